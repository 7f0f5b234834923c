/*
 * Recolors white shapes in pages shown inside a Frame so they follow the application's
 * "Foreground" brush, using ViewHelper's depth-first walk over the visual tree. When NZStyle's
 * IconFrame_LoadCompleted handler runs, each Shape whose Stroke or Fill text matches "#", any two
 * characters, then "FFFFFF" gets the Foreground colour, keeping its own alpha when that is not
 * opaque. Three attached properties let markup attach an icon Uri, a label string and a background
 * Brush to any element. PlacementRectangleConverter turns two bound numbers into a small Rect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Navigation;
using System.Windows.Data;
using System.Windows.Threading;

namespace NanoZoomer.NZLib
{
    public class ViewHelper
    {
        /// <summary>
        /// Walks depth-first in pre-order: the callback sees each child before that child's own
        /// descendants. The root object itself is never passed to the callback, and recursion goes
        /// as deep as the tree.
        /// </summary>
        public static void ProcAllChild(DependencyObject obj, Action<DependencyObject> callback)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < childrenCount; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                callback(child);
                ProcAllChild(child, callback);
            }
        }

        /// <summary>
        /// Depth-first search that returns the first match in pre-order, excluding the root itself,
        /// or null when nothing matches. The result is typed DependencyObject, so callers must cast
        /// it to T themselves.
        /// </summary>
        public static DependencyObject GetFirstDescendant<T>(DependencyObject obj)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < childrenCount; ++i)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                //子要素がTの型と同じかどうかを調べる
                if (child is T)
                {
                    //初めにみつかった同じ型の子要素を返す
                    return child;
                }
                else
                {
                    //再帰メソッド
                    DependencyObject descendant = GetFirstDescendant<T>(child);
                    // Returns only a real match, so that an empty subtree lets the loop go on to
                    // the next sibling.
                    if (descendant != null)
                    {
                        return descendant;
                    }
                }
            }
            return null;
        }

    }

    /// <summary>
    /// NZStyle.xaml の相互作用ロジック
    /// </summary>
    public partial class NZStyle : ResourceDictionary
    {
        public NZStyle()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles a Frame finishing its load. A sender that is not a Frame, or content that is not
        /// a DependencyObject (such as null), ends the handler with nothing changed.
        /// </summary>
        private void IconFrame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            Frame frame = sender as Frame;
            if (frame == null)
            {
                return;
            }

            DependencyObject content = frame.Content as DependencyObject;
            if (content == null)
            {
                return;
            }

            // Brush text has the form "#AARRGGBB", so "#80FFFFFF" and "#FFFFFFFF" both match. The
            // pattern is unanchored, so any string containing such a run matches.
            Regex reg = new Regex(@"#..FFFFFF");
            ViewHelper.ProcAllChild(content, (DependencyObject obj) =>
            {
                Shape shape = obj as Shape;
                if (shape != null)
                {
                    if (shape.Stroke != null && reg.IsMatch(shape.Stroke.ToString()))
                    {
                        if (shape.Stroke is SolidColorBrush)
                        {
                            // Keeps the shape's own transparency: "#80FFFFFF" becomes the
                            // Foreground RGB with alpha 0x80. In this branch the "Foreground"
                            // resource must resolve to a SolidColorBrush, because its Color is
                            // read directly.
                            byte a = ((SolidColorBrush)shape.Stroke).Color.A;
                            if (a != 0xFF)
                            {
                                SolidColorBrush baseBrush = Application.Current.FindResource("Foreground") as SolidColorBrush;
                                shape.Stroke = new SolidColorBrush(Color.FromArgb(a, baseBrush.Color.R, baseBrush.Color.G, baseBrush.Color.B));
                            }
                            else
                            {
                                // An opaque white brush is replaced by the resource brush instance
                                // itself, so every such shape shares that one brush.
                                shape.Stroke = Application.Current.FindResource("Foreground") as Brush;
                            }
                        }
                        else
                        {
                            shape.Stroke = Application.Current.FindResource("Foreground") as Brush;
                        }
                    }
                    // Fill follows exactly the same rules as Stroke above.
                    if (shape.Fill != null && reg.IsMatch(shape.Fill.ToString()))
                    {
                        if (shape.Fill is SolidColorBrush)
                        {
                            byte a = ((SolidColorBrush)shape.Fill).Color.A;
                            if (a != 0xFF)
                            {
                                SolidColorBrush baseBrush = Application.Current.FindResource("Foreground") as SolidColorBrush;
                                shape.Fill = new SolidColorBrush(Color.FromArgb(a, baseBrush.Color.R, baseBrush.Color.G, baseBrush.Color.B));
                            }
                            else
                            {
                                shape.Fill = Application.Current.FindResource("Foreground") as Brush;
                            }
                        }
                        else
                        {
                            shape.Fill = Application.Current.FindResource("Foreground") as Brush;
                        }
                    }

                }
            });
        }

    }

    // 添付プロパティ IconSource
    public class AttachableIconSourceProperty
    {
        /// <summary>
        /// Registered without metadata, so an element that never sets it reads null.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty =
            DependencyProperty.RegisterAttached(
                "IconSource",
                typeof(Uri),
                typeof(AttachableIconSourceProperty));

        public static void SetIconSource(DependencyObject obj, Uri value)
        {
            obj.SetValue(IconSourceProperty, value);
        }

        public static Uri GetIconSource(DependencyObject obj)
        {
            return (Uri)obj.GetValue(IconSourceProperty);
        }
    }

    // 添付プロパティ Label
    public class AttachableLabelProperty
    {
        /// <summary>
        /// Defaults to an empty string, so unset elements read "" rather than null.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.RegisterAttached(
                "Label",
                typeof(string),
                typeof(AttachableLabelProperty),
                new PropertyMetadata(""));

        public static void SetLabel(DependencyObject obj, string value)
        {
            obj.SetValue(LabelProperty, value);
        }

        public static string GetLabel(DependencyObject obj)
        {
            return (string)obj.GetValue(LabelProperty);
        }
    }

    // 添付プロパティ Background
    public class AttachableBackgroundProperty
    {
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.RegisterAttached(
                "Background",
                typeof(Brush),
                typeof(AttachableBackgroundProperty));

        public static void SetBackground(DependencyObject obj, Brush value)
        {
            obj.SetValue(BackgroundProperty, value);
        }

        public static Brush GetBackground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(BackgroundProperty);
        }
    }

    public class PlacementRectangleConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Rect's first two arguments are its position, so the result is a 1×1 rectangle at
                // (value[0]-1, value[1]-1): for example, 200 and 50 give (199, 49). A non-double
                // item or fewer than two values ends in the catch, which returns null.
                double width = (double)(value[0]) - 1.0;
                double height = (double)(value[1]) - 1.0;
                double x = 1.0;
                double y = 1.0;

                return new Rect(width, height, x, y);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This converter works one way only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
