/*
 * Draws a ring-shaped progress indicator from two Path arcs. frontCircle runs clockwise from the
 * top to the progress angle, and backCircle runs counterclockwise over the rest. SetProgressData
 * rebuilds their geometry from ProgressRate, each Path's Width and its stroke thickness. The
 * property-change callbacks copy colours, sizes and visibility onto the named elements: the arcs
 * and OuterBase, OuterCover, InnerBase and InnerCover. The Loaded handler draws the arcs for the
 * first time. Size changes redraw only after loading, once the Paths' Width bindings have been
 * refreshed. IsAnimation starts or stops the "busyAnimation" storyboard and grows or shrinks the
 * inner elements by Thick.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;


namespace NanoZoomer.NZLib
{
    /// <summary>
    /// usercircleprogressd.xaml の相互作用ロジック
    /// </summary>
    public partial class userCircleProgressD : UserControl
    {
        // Path.DataのArcSegmentに指定する値
        private const double ROUND_ANGLE = 360.0;       // 終点の角度の丸め処理に使う定数
        private const double STRAIGHT_ANGLE = 180.0;    // 終点計算時の補間処理で使う定数
        private const double RIGHT_ANGLE = 90.0;        // 終点計算時の補間処理で使う定数
        /// <summary>
        /// 0% gives 0.1° and 100% gives 359.9°, so the arc's end point never equals its start
        /// point.
        /// </summary>
        private const double END_OFFSET = 0.1;          // データの終点の角度を調整するオフセット値

        public userCircleProgressD()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 進行状況割合：DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ProgressRateProperty = DependencyProperty.Register(
            "ProgressRate", typeof(int), typeof(userCircleProgressD), new PropertyMetadata(0, OnProgressRatePropertyChanged, Check_ProgressRate));

        /// <summary>
        /// 進行状況割合：CLRプロパティ
        /// </summary>
        public int ProgressRate
        {
            get { return (int)GetValue(ProgressRateProperty); }
            set { SetValue(ProgressRateProperty, value); }
        }

        /// <summary>
        /// 進行状況割合：値変更時
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnProgressRatePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            userCircleProgressD instance = obj as userCircleProgressD;

            if (instance != null)
            {
                // The value has already passed Check_ProgressRate, so it is always between 0 and
                // 100 here.
                int value = Convert.ToInt32(e.NewValue);

                // Both arcs get the same value: the front arc draws the finished part and the back
                // arc draws the remainder, so they must always be updated as a pair.
                SetProgressData(ref instance.frontCircle, value, true);
                SetProgressData(ref instance.backCircle, value, false);
            }
        }

        /// <summary>
        /// 進行状況割合：値チェック
        /// </summary>
        /// <param name="d"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object Check_ProgressRate(DependencyObject d, object value)
        {
            // Acts as the coercion callback: -5 becomes 0 and 150 becomes 100, and both the change
            // callback and the ProgressRate getter see the coerced value.
            int iVal = (int)value;
            if (iVal < 0)
                return 0;
            else if (iVal > 100)
                return 100;

            return iVal;
        }

        /// <summary>
        /// 表側：DependencyProperty
        /// </summary>
        public static readonly DependencyProperty FrontColorProperty = DependencyProperty.Register(
            "FrontColor", typeof(SolidColorBrush), typeof(userCircleProgressD), new PropertyMetadata(Brushes.YellowGreen, OnFrontColorPropertyChanged));

        /// <summary>
        /// アイコンの表側色：CLRプロパティ
        /// </summary>
        public SolidColorBrush FrontColor
        {
            get { return (SolidColorBrush)GetValue(FrontColorProperty); }
            set { SetValue(FrontColorProperty, value); }
        }

        /// <summary>
        /// 表側色：値変更時
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnFrontColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            userCircleProgressD instance = obj as userCircleProgressD;

            if (instance != null)
            {
                SolidColorBrush scb = (SolidColorBrush)e.NewValue;

                // One brush instance is shared by the front arc's stroke and both base fills.
                instance.frontCircle.Stroke = scb;

                instance.OuterBase.Fill = scb;
                instance.InnerBase.Fill = scb;
            }
        }

        /// <summary>
        /// 裏側：DependencyProperty
        /// </summary>
        public static readonly DependencyProperty BackColorProperty = DependencyProperty.Register(
            "BackColor", typeof(SolidColorBrush), typeof(userCircleProgressD), new PropertyMetadata(Brushes.Black, OnBackColorPropertyChanged));

        /// <summary>
        /// 裏側：CLRプロパティ
        /// </summary>
        public SolidColorBrush BackColor
        {
            get { return (SolidColorBrush)GetValue(BackColorProperty); }
            set { SetValue(BackColorProperty, value); }
        }

        /// <summary>
        /// 裏側色：値変更時
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnBackColorPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            userCircleProgressD instance = obj as userCircleProgressD;

            if (instance != null)
            {
                SolidColorBrush scb = (SolidColorBrush)e.NewValue;

                // The back colour goes only to the two cover elements; the back arc's stroke is
                // not set here.
                instance.OuterCover.Fill = scb;
                instance.InnerCover.Fill = scb;
            }
        }



        /// <summary>
        /// サイズ：DependencyProperty
        /// </summary>
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(
            "Size", typeof(int), typeof(userCircleProgressD), new PropertyMetadata(300, OnSizePropertyChanged)
            );

        /// <summary>
        /// コントロールのサイズ：CLRプロパティ
        /// </summary>
        public int Size
        {
            get { return (int)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        /// <summary>
        /// サイズ：値変更時
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnSizePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            userCircleProgressD instance = obj as userCircleProgressD;

            if (instance != null)
            {
                int value = Convert.ToInt32(e.NewValue);

                // The outer frame and outer base use Size itself; the other elements shrink from
                // it according to Thick.
                instance.circleProgressBar.Width = value;
                instance.circleProgressBar.Height = value;
                instance.OuterBase.Width = value;
                instance.OuterBase.Height = value;

                // Example with Size 300 and Thick 20: OuterCover 300-5=295, InnerBase 300-38=262,
                // InnerCover 300-43=257. Thick/4 is integer division, so Thick 22 still subtracts
                // 5. Any result that is not positive is clamped to 0.
                if (0 < (value - (instance.Thick / 4)))
                {
                    instance.OuterCover.Width = value - (instance.Thick / 4);
                    instance.OuterCover.Height = value - (instance.Thick / 4);
                }
                else
                {
                    instance.OuterCover.Width = 0;
                    instance.OuterCover.Height = 0;
                }
                if (0 < (value - (instance.Thick * 1.9)))
                {
                    instance.InnerBase.Width = value - (instance.Thick * 1.9);
                    instance.InnerBase.Height = value - (instance.Thick * 1.9);
                }
                else
                {
                    instance.InnerBase.Width = 0;
                    instance.InnerBase.Height = 0;
                }
                if (0 < (value - (instance.Thick * 2.15)))
                {
                    instance.InnerCover.Width = value - (instance.Thick * 2.15);
                    instance.InnerCover.Height = value - (instance.Thick * 2.15);
                }
                else
                {
                    instance.InnerCover.Width = 0;
                    instance.InnerCover.Height = 0;
                }

                // 読込後は、円弧を算出する Path の幅（Size へのバインド）を先に反映してから描き直す（読込前は usercontrol_Loaded が描く）
                if (instance.IsLoaded)
                {
                    instance.frontCircle.GetBindingExpression(WidthProperty).UpdateTarget();
                    instance.backCircle.GetBindingExpression(WidthProperty).UpdateTarget();
                    SetProgressData(ref instance.frontCircle, instance.ProgressRate, true);
                    SetProgressData(ref instance.backCircle, instance.ProgressRate, false);
                }
            }
        }

        /// <summary>
        /// 表示線幅：DependencyProperty
        /// </summary>
        public static readonly DependencyProperty ThickProperty = DependencyProperty.Register(
            "Thick", typeof(int), typeof(userCircleProgressD), new PropertyMetadata(20, OnThickPropertyChanged)
            );

        /// <summary>
        /// 円表示部の線の幅：CLRプロパティ
        /// </summary>
        public int Thick
        {
            get { return (int)GetValue(ThickProperty); }
            set { SetValue(ThickProperty, value); }
        }

        /// <summary>
        /// 表示線幅：値変更時
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnThickPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            userCircleProgressD instance = obj as userCircleProgressD;

            if (instance != null)
            {
                int value = Convert.ToInt32(e.NewValue);

                instance.frontCircle.StrokeThickness = value;
                instance.backCircle.StrokeThickness = value;

                // 円弧は線幅から開始点・半径・終点を算出するので描き直す
                SetProgressData(ref instance.frontCircle, instance.ProgressRate, true);
                SetProgressData(ref instance.backCircle, instance.ProgressRate, false);

                // Recomputes the same sizes as OnSizePropertyChanged with the new thickness, so
                // the formulas in both callbacks must be kept identical.
                instance.OuterBase.Width = instance.Size;
                instance.OuterBase.Height = instance.Size;

                if (0 < (instance.Size - (value / 4)))
                {
                    instance.OuterCover.Width = instance.Size - (value / 4);
                    instance.OuterCover.Height = instance.Size - (value / 4);
                }
                else
                {
                    instance.OuterCover.Width = 0;
                    instance.OuterCover.Height = 0;
                }
                if (0 < (instance.Size - (value * 1.9)))
                {
                    instance.InnerBase.Width = instance.Size - (value * 1.9);
                    instance.InnerBase.Height = instance.Size - (value * 1.9);
                }
                else
                {
                    instance.InnerBase.Width = 0;
                    instance.InnerBase.Height = 0;
                }
                if (0 < (instance.Size - (value * 2.15)))
                {
                    instance.InnerCover.Width = instance.Size - (value * 2.15);
                    instance.InnerCover.Height = instance.Size - (value * 2.15);
                }
                else
                {
                    instance.InnerCover.Width = 0;
                    instance.InnerCover.Height = 0;
                }
            }
        }

        /// <summary>
        /// 上下左右に見える枠線表示：DependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsBorderProperty = DependencyProperty.Register(
            "IsBorder", typeof(Visibility), typeof(userCircleProgressD),
            new PropertyMetadata(Visibility.Collapsed, OnIsBorderPropertyChanged)
            );

        /// <summary>
        /// 上下左右に見える枠線表示の有無：CLRプロパティ
        /// </summary>
        public Visibility IsBorder
        {
            get { return (Visibility)GetValue(IsBorderProperty); }
            set { SetValue(IsBorderProperty, value); }
        }

        /// <summary>
        /// 枠線表示の有無：値変更時
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnIsBorderPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            userCircleProgressD instance = obj as userCircleProgressD;

            if (instance != null)
            {
                Visibility value = (Visibility)e.NewValue;

                // Applies to all four frame elements; IsAnimation later overrides only the two
                // outer ones.
                instance.OuterBase.Visibility = value;
                instance.OuterCover.Visibility = value;
                instance.InnerBase.Visibility = value;
                instance.InnerCover.Visibility = value;
            }
        }

        /// <summary>
        /// Draws both arcs once the control has loaded and the Paths' bound Width is available.
        /// Before that, OnSizePropertyChanged skips redrawing, but ProgressRate and Thick changes
        /// still redraw from whatever Width the Paths have.
        /// </summary>
        private void usercontrol_Loaded(object sender, RoutedEventArgs e)
        {
            SetProgressData(ref frontCircle, ProgressRate, true);
            SetProgressData(ref backCircle, ProgressRate, false);
        }


        /// <summary>
        /// 回転アニメーション：DependencyProperty
        /// </summary>
        public static readonly DependencyProperty IsAnimationProperty = DependencyProperty.Register(
            "IsAnimation",
            typeof(bool),
            typeof(userCircleProgressD),
            new PropertyMetadata(false, OnIsAnimationPropertyChanged));

        /// <summary>
        /// 回転アニメーションの有無：CLRプロパティ
        /// </summary>
        public bool IsAnimation
        {
            get { return (bool)GetValue(IsAnimationProperty); }
            set { SetValue(IsAnimationProperty, value); }
        }

        /// <summary>
        /// 回転アニメーションの有無：値変更時
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnIsAnimationPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            userCircleProgressD instance = obj as userCircleProgressD;

            if (instance != null)
            {
                // 回転アニメーションの有無
                if ((bool)e.NewValue)
                {
                    //回転
                    (instance.Resources["busyAnimation"] as System.Windows.Media.Animation.Storyboard).Begin();
                    //枠線非表示
                    instance.OuterBase.Visibility = Visibility.Collapsed;
                    instance.OuterCover.Visibility = Visibility.Collapsed;

                    //回転時は赤丸緑色隠しを回転範囲分少し大きくしておかないと見えてしまう
                    instance.InnerBase.Width += instance.Thick;
                    // The false branch subtracts the same Thick. WPF calls this only when the
                    // value really changes, so growing and shrinking alternate and restore the
                    // original size while Thick stays the same.
                    instance.InnerBase.Height += instance.Thick;
                    instance.InnerCover.Width += instance.Thick;
                    instance.InnerCover.Height += instance.Thick;
                }
                else
                {
                    //停止
                    (instance.Resources["busyAnimation"] as System.Windows.Media.Animation.Storyboard).Stop();
                    //枠線表示を枠線表示の有無（IsBorder）に戻す
                    instance.OuterBase.Visibility = instance.IsBorder;
                    // Visibility is restored from IsBorder rather than set to Visible, so frames
                    // stay hidden when IsBorder is Collapsed. The inner elements were never
                    // hidden, so only their sizes are reverted.
                    instance.OuterCover.Visibility = instance.IsBorder;

                    // 赤丸緑色隠しを元に戻す
                    instance.InnerBase.Width -= instance.Thick;
                    instance.InnerBase.Height -= instance.Thick;
                    instance.InnerCover.Width -= instance.Thick;
                    instance.InnerCover.Height -= instance.Thick;
                }
            }
        }

        /// <summary>
        /// プログレスバー要素に、指定された値による新しいデータを設定
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        /// <param name="isFront"></param>
        private static void SetProgressData(ref Path element, double value, bool isFront)
        {
            // 現在の角度を算出
            double offset = element.StrokeThickness / 2;
            // Half the stroke is inset so the stroke, which is centred on the arc, stays inside
            // the Path. Example with Width 300 and Thick 20: offset 10, radius 140, start point
            // (150, 10). At 25%, the angle is 90° and the end point is (280, 140)+10 = (290, 150),
            // the right middle. This relies on element.Width being a number; an unset Width (NaN)
            // produces NaN geometry.
            double angle = CalcAngle(value);

            // PathFigureを作成
            var figure = new PathFigure
            {
                StartPoint = new Point(element.Width / 2, offset) // 上部が開始点
            };

            // 終点を算出
            double radius = element.Width / 2 - offset;
            // CalcEndPoint works in a square of side 2×radius starting at the origin, which is why
            // the offset is added afterwards.
            var end = CalcEndPoint(angle, radius);

            // ArcSegmentを作成
            var arcSegment = new ArcSegment
            {
                Point = new Point(end.X + offset, end.Y + offset),
                Size = new Size(radius, radius),
                IsLargeArc = isFront ? angle >= STRAIGHT_ANGLE : !(angle >= STRAIGHT_ANGLE),
                SweepDirection = isFront ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                RotationAngle = 0
            };

            // PathFigureにArcSegmentを設定
            // ※StartPointと終点が等しいとArcSegmentは描画されないので注意
            figure.Segments.Clear();
            // IsLargeArc is opposite for the two arcs and their sweep directions are opposite, so
            // together they close the circle. At 90°, the front arc is the small 90° arc and the
            // back arc is the large 270° one.
            figure.Segments.Add(arcSegment);

            // 要素のDataプロパティに新PathFigureを設定
            element.Data = new PathGeometry(new[] { figure });
        }

        /// <summary>
        /// 角度計算
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static double CalcAngle(double value)
        {
            // Each whole percent is 3.6°, so 25 gives 90°. Values are floored, and the ends are
            // pulled in by END_OFFSET.
            double angle = Math.Floor(value) * (ROUND_ANGLE / 100.0);

            // 角度は0～360°の間になければならない
            // NOTE 正確な0°、360°で指定すると、ArcSegmentが正常に描画されないので微調整
            if (angle <= 0.0)
                return END_OFFSET;
            else if(angle >= ROUND_ANGLE)
                return (ROUND_ANGLE - END_OFFSET);
            else
                return angle;
        }

        /// <summary>
        /// 終点計算
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        private static Point CalcEndPoint(double angle, double radius)
        {
            // 指定された角度を算出する為の補間倍率（-90°からスタートしてるので-90°シフト）
            double ratio = (((Math.PI) * (angle - RIGHT_ANGLE)) / STRAIGHT_ANGLE);

            // 終点位置を算出
            double xEnd = radius + radius * Math.Cos(ratio);
            // The angle is converted to radians after shifting by -90°, so 0° lands at the top
            // (radius, 0) and 90° at (2r, r). Because WPF's y axis points down, a growing angle
            // moves clockwise on screen.
            double yEnd = radius + radius * Math.Sin(ratio);

            return new Point(xEnd, yEnd);
        }
    }
}
