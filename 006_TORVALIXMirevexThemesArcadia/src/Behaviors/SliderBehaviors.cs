/*
 * Adds an attached "NavigateToClickLocation" property that makes a mouse or touch release on a
 * slider set its Value to the pointer position. The property value is the Slider to drive. The
 * element the property is set on is the surface whose width maps onto the slider's range. A
 * per-element NavigateToClickLocationBehavior is created once and kept in a private attached
 * property; it is attached on a non-null value and detached on null. It subscribes to the slider's
 * input only after the target raises Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVALIX.Mirevex.Themes.Arcadia.Behaviors
{
    public static class SliderBehaviors
    {
        private static readonly DependencyProperty NavigateToClickLocationBehaviorProperty =
            DependencyProperty.RegisterAttached("NavigateToClickLocationBehavior", typeof(NavigateToClickLocationBehavior), typeof(SliderBehaviors), new PropertyMetadata(null));

        private static readonly DependencyProperty NavigateToClickLocationProperty =
            DependencyProperty.RegisterAttached("NavigateToClickLocation", typeof(Control), typeof(SliderBehaviors), new PropertyMetadata(OnNavigateToClickLocationChanged));

        public static Control GetNavigateToClickLocation(FrameworkElement target)
        {
            return (Control)target.GetValue(NavigateToClickLocationProperty);
        }

        public static void SetNavigateToClickLocation(FrameworkElement target, Control value)
        {
            target.SetValue(NavigateToClickLocationProperty, value);
        }

        private static void OnNavigateToClickLocationChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = o as FrameworkElement;
            var behavior = GetOrCreateBehavior(frameworkElement);

            if (e.NewValue != null)
            {
                behavior.Attach();
                frameworkElement.SetValue(NavigateToClickLocationBehaviorProperty, behavior);
            }
            else
            {
                behavior.Detach();
                frameworkElement.SetValue(NavigateToClickLocationBehaviorProperty, null);
            }
        }

        /// <summary>
        /// The slider is read from the attached property only when the behavior is created. If the
        /// property is later set to a different slider, the stored behavior keeps driving the first
        /// one.
        /// </summary>
        private static NavigateToClickLocationBehavior GetOrCreateBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(NavigateToClickLocationBehaviorProperty) as NavigateToClickLocationBehavior;

            if (behavior == null)
            {
                behavior = new NavigateToClickLocationBehavior();
                behavior.Target = target;
                // A Control that is not a Slider gives null through the as cast.
                behavior.Slider = (Control)GetNavigateToClickLocation(target) as Slider;
            }
            return behavior;
        }

        public class NavigateToClickLocationBehavior
        {
            public FrameworkElement Target { get; set; }

            public Slider Slider;

            /// <summary>
            /// Attach only hooks Loaded; the slider events are added in Target_Loaded.
            /// </summary>
            public void Attach()
            {
                Target.Loaded += Target_Loaded;
            }

            /// <summary>
            /// Unhooks Loaded and, when a slider was found, both input handlers. Removing a handler
            /// that was never added has no effect.
            /// </summary>
            public void Detach()
            {
                Target.Loaded -= Target_Loaded;
                if (Slider != null)
                {
                    Slider.MouseLeftButtonUp -= MouseLeftButtonUp;
                    Slider.TouchUp -= OnTouchUp;
                }
            }

            void Target_Loaded(object sender, RoutedEventArgs e)
            {
                Slider.MouseLeftButtonUp += MouseLeftButtonUp;
                Slider.TouchUp += OnTouchUp;
            }

            /// <summary>
            /// Maps the pointer's horizontal offset within Target to the same fraction of the
            /// slider range. Example: Minimum 0, Maximum 200, release at X 75 on a 300-wide target
            /// gives 0.25 and Value 50.
            /// </summary>
            void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                double sliderRelativeXLocation = e.GetPosition(Target).X/Target.ActualWidth;
                Slider.Value = Slider.Minimum + sliderRelativeXLocation*(Slider.Maximum - Slider.Minimum);
            }

            /// <summary>
            /// Uses the same mapping as the mouse handler, with the touch point's position relative
            /// to Target.
            /// </summary>
            void OnTouchUp(object sender, TouchEventArgs e)
            {
                var sliderRelativeXLocation = e.GetTouchPoint(Target).Position.X / Target.ActualWidth;
                Slider.Value = Slider.Minimum + sliderRelativeXLocation * (Slider.Maximum - Slider.Minimum);
            }
        }
    }
}
