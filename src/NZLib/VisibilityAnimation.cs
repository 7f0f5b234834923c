/*
 * Delays hiding of opted-in WPF elements until a fade or slide-out animation has run, and animates
 * showing them too. Setting the attached AnimationType registers an element in a static state
 * table. A coerce callback added to Visibility for every FrameworkElement keeps registered
 * elements Visible and starts the animation. The animation's completion callback then applies the
 * requested value while the state still says animating, so coercion lets that value through.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace NanoZoomer.NZLib
{
    public class VisibilityAnimation
    {
        public enum AnimationType { None = 0, Blur, SlideRL };
        public static readonly DependencyProperty AnimationTypeProperty =
            DependencyProperty.RegisterAttached("AnimationType", typeof(AnimationType), typeof(VisibilityAnimation),
                new FrameworkPropertyMetadata(AnimationType.None,
                    (d, e) =>
                    {
                        // Non-FrameworkElement targets are ignored, because the coercion hook only
                        // handles FrameworkElement.
                        if (!(d is FrameworkElement element)) { return; }

                        if ((AnimationType)e.NewValue == AnimationType.None)
                        {
                            // Setting None unregisters the element, so coercion passes its
                            // Visibility through unchanged again.
                            elements.Remove(element);
                            return;
                        }
                        if (!elements.ContainsKey(element))
                            elements.Add(element, new ElementState { animating = false, target = Visibility.Visible });
                    }));
        public static AnimationType GetAnimationType(DependencyObject d)
        {
            return (AnimationType)d.GetValue(AnimationTypeProperty);
        }
        public static void SetAnimationType(DependencyObject d, AnimationType value)
        {
            d.SetValue(AnimationTypeProperty, value);
        }

        /// <summary>
        /// Both animation kinds run for 300 ms.
        /// </summary>
        private static double ANIMATION_DURATION = 300.0;

        /// <summary>
        /// Per-element record: whether an animation is running, and which Visibility it will apply
        /// when it completes.
        /// </summary>
        private struct ElementState
        {
            public bool animating;
            public Visibility target;
        }
        static VisibilityAnimation()
        {
            // The coerce callback runs on every FrameworkElement, but it returns the base value
            // unchanged for elements that are not in the table.
            UIElement.VisibilityProperty.AddOwner(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(Visibility.Visible,
                    (d, e) =>
                    {
                    }, new CoerceValueCallback(CoerceValue)));
        }
        private static void StartAnimation(FrameworkElement elm, Visibility v)
        {
            elements[elm] = new ElementState { animating = true, target = v };
        }
        /// <summary>
        /// The value must be applied before the state is reset. Applying it re-runs coercion, and
        /// only the "animating with a matching target" path returns the hidden value. A data-bound
        /// Visibility is re-applied by resetting its binding, which keeps the binding in place.
        /// </summary>
        private static void EndAnimation(FrameworkElement elm, Visibility v)
        {
            if (v != Visibility.Visible)
            {
                if (BindingOperations.IsDataBound(elm, UIElement.VisibilityProperty))
                {
                    Binding binding = BindingOperations.GetBinding(elm, UIElement.VisibilityProperty);
                    BindingOperations.SetBinding(elm, UIElement.VisibilityProperty, binding);
                }
                else
                {
                    elm.Visibility = v;
                }
            }
            elements[elm] = new ElementState { animating = false, target = Visibility.Visible };
        }


        private static Dictionary<FrameworkElement, ElementState> elements = new Dictionary<FrameworkElement, ElementState>();

        /// <summary>
        /// Example of hiding: the base value is Collapsed while the element is Visible and idle.
        /// The target is recorded and the opacity fades from 1 to 0, but Visible is returned. When
        /// the fade completes, Collapsed is applied and passes through.
        /// </summary>
        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            if (!(d is FrameworkElement elm)) { return baseValue; }

            if (!elements.ContainsKey(elm))
                return baseValue;

            Visibility v = (Visibility)baseValue;
            // During an animation, a request for the same target is passed through. A different
            // target stops the running opacity animation at its current value, and a new animation
            // starts below.
            if (elements[elm].animating)
            {
                if (elements[elm].target == v)
                    return baseValue;

                DoubleAnimation animation = new DoubleAnimation()
                {
                    BeginTime = null
                };
                elm.BeginAnimation(UIElement.OpacityProperty, animation);

            }
            else if (v == elm.Visibility)
            {
                return baseValue;
            }

            StartAnimation(elm, v);
            if (GetAnimationType(elm) == AnimationType.Blur)
            {
                DoubleAnimation animation = new DoubleAnimation()
                {
                    Duration = new Duration(System.TimeSpan.FromMilliseconds(ANIMATION_DURATION))
                };
                // The target is read at completion time, from the table.
                animation.Completed += (sender, eventArgs) => { EndAnimation(elm, elements[elm].target); };
                if (v == Visibility.Collapsed || v == Visibility.Hidden)
                {
                    animation.From = 1.0;
                    animation.To = 0.0;
                }
                else
                {
                    animation.From = 0.0;
                    animation.To = 1.0;
                }
                elm.BeginAnimation(UIElement.OpacityProperty, animation);
            }
            else if (GetAnimationType(elm) == AnimationType.SlideRL)
            {
                DoubleAnimation animation = new DoubleAnimation()
                {
                    Duration = new Duration(System.TimeSpan.FromMilliseconds(ANIMATION_DURATION))
                };
                animation.Completed += (sender, eventArgs) => { EndAnimation(elm, elements[elm].target); };
                if (v == Visibility.Collapsed || v == Visibility.Hidden)
                {
                    animation.From = 0;
                    // The element slides its own width along Canvas.Right. For example, a width of
                    // 200 moves it from 0 to -200.
                    animation.To = -elm.ActualWidth;
                }
                else
                {
                    animation.From = -elm.ActualWidth;
                    animation.To = 0;
                }
                Storyboard storyboard = new Storyboard();
                Storyboard.SetTarget(animation, elm);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Right)"));
                storyboard.Children.Add(animation);
                storyboard.Begin();
            }
            // The element stays visible while it animates. The real value arrives through the
            // completion callback.
            return Visibility.Visible;
        }
    }
}
