/*
 * Attaches commands to touch input on WPF elements: one command runs on touch down, another on
 * touch up, and a third property zooms the element during manipulation. Each public ICommand
 * property has a change callback that fetches or creates a helper object, stored per element in a
 * private attached property. The helper subscribes to the element's events when the command is
 * first set and unsubscribes when it is cleared. The IgnoreControls and IgnoreControlsOnDown flags
 * write into that same helper, so they work whether they are set before or after the command. When
 * a flag is on, touches on sliders, buttons, text boxes or password boxes do not reach its
 * command.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows;
using System;
using System.Windows.Media;

namespace TORVALIX.Behaviors
{
    public static class TouchBehaviors
    {
        #region TouchUp

        /// <summary>
        /// Holds the per-element TouchUpCommandBehavior shared by the TouchUpCommand and
        /// IgnoreControls callbacks; it is private, so only those callbacks read or write it.
        /// </summary>
        private static readonly DependencyProperty TouchUpCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("TouchUpCommandBehavior",
             typeof(TouchUpCommandBehavior),
             typeof(TouchBehaviors),
             new PropertyMetadata(null));

        private static readonly DependencyProperty TouchUpCommandProperty =
            DependencyProperty.RegisterAttached("TouchUpCommand",
            typeof(ICommand), typeof(TouchBehaviors),
            new PropertyMetadata(new PropertyChangedCallback(OnTouchUpCommandChanged)));

        public static ICommand GetTouchUpCommand(FrameworkElement target)
        {
            return (ICommand)target.GetValue(TouchUpCommandProperty);
        }

        public static void SetTouchUpCommand(FrameworkElement target, ICommand value)
        {
            target.SetValue(TouchUpCommandProperty, value);
        }

        /// <summary>
        /// No default value is given, so the flag starts as false. The change callback runs only on
        /// an actual change, so writing false from XAML leaves the helper untouched.
        /// </summary>
        private static readonly DependencyProperty IgnoreControlsProperty =
            DependencyProperty.RegisterAttached("IgnoreControls",
            typeof(bool), typeof(TouchBehaviors),
            new PropertyMetadata(new PropertyChangedCallback(OnIgnoreControlsChanged)));

        public static bool GetIgnoreControls(FrameworkElement target)
        {
            return (bool)target.GetValue(IgnoreControlsProperty);
        }

        public static void SetIgnoreControls(FrameworkElement target, bool value)
        {
            target.SetValue(IgnoreControlsProperty, value);
        }

        /// <summary>
        /// Going from null to a command subscribes, and going back to null unsubscribes and drops
        /// the helper. Changing from one command to another only swaps Value, keeping the single
        /// existing subscription.
        /// </summary>
        private static void OnTouchUpCommandChanged(
            DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement target = o as FrameworkElement;

            TouchUpCommandBehavior behavior = GetOrCreateTouchUpCommandBehavior(target);

            if (e.OldValue == null && e.NewValue != null)
            {
                //New TouchLeftButtonUpCommand behavior
                behavior.Attach();
                behavior.Value = (ICommand)e.NewValue;
                target.SetValue(TouchUpCommandBehaviorProperty, behavior);

            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                //Old TouchLeftButtonUpCommand behavior
                behavior.Detach();
                target.SetValue(TouchUpCommandBehaviorProperty, null);
            }
            else if (e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
            }
        }

        /// <summary>
        /// Stores the flag on the same helper the command callback uses and saves that helper on
        /// the element, even before any command is set. A TouchUpCommand set afterwards then picks
        /// it up through GetOrCreateTouchUpCommandBehavior, keeping the flag. Clearing the command
        /// later drops the helper and its flag with it.
        /// </summary>
        private static void OnIgnoreControlsChanged(
           DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement target = o as FrameworkElement;

            TouchUpCommandBehavior behavior = GetOrCreateTouchUpCommandBehavior(target);

            if (e.NewValue != null)
            {
                behavior.IgnoreControls = (bool)e.NewValue;
                target.SetValue(TouchUpCommandBehaviorProperty, behavior);
            }
            else
            {
                target.SetValue(TouchUpCommandBehaviorProperty, null);
            }
        }

        /// <summary>
        /// Looks up the helper on the element and creates a new one, not yet subscribed or stored,
        /// only when none exists.
        /// </summary>
        private static TouchUpCommandBehavior GetOrCreateTouchUpCommandBehavior(
            FrameworkElement target)
        {
            TouchUpCommandBehavior behavior =
              target.GetValue(TouchUpCommandBehaviorProperty) as TouchUpCommandBehavior;

            if (behavior == null)
            {
                behavior = new TouchUpCommandBehavior();
                behavior.Target = target;
            }
            return behavior;
        }

        /// <summary>
        /// Helper for one element; PreviewTouchUp is a tunnelling event, so its handler runs before
        /// the touched child sees the touch.
        /// </summary>
        public class TouchUpCommandBehavior
        {
            public FrameworkElement Target { get; set; }
            public ICommand Value { get; set; }
            public Boolean IgnoreControls { get; set; }

            public void Attach()
            {
                Target.PreviewTouchUp += OnTouchLeftButtonUp;
            }

            public void Detach()
            {
                Target.PreviewTouchUp -= OnTouchLeftButtonUp;
            }

            /// <summary>
            /// When IgnoreControls is set, either of two checks skips the command: the touched
            /// element is itself a control, or it belongs to a control's template. For example,
            /// touching the Border inside a Button's template makes the Border the OriginalSource,
            /// and its TemplatedParent is the Button, so the command does not run. Only one
            /// TemplatedParent level is checked.
            /// </summary>
            private void OnTouchLeftButtonUp(object sender, TouchEventArgs e)
            {
                if (IgnoreControls && e.OriginalSource != null && IsFormControl(e.OriginalSource))
                    return;

                if (IgnoreControls && e.OriginalSource != null && e.OriginalSource is FrameworkElement)
                {
                    FrameworkElement e1 = e.OriginalSource as FrameworkElement;
                    if (e1.TemplatedParent != null && IsFormControl(e1.TemplatedParent))
                        return;
                }

                // CanExecute is asked with null while Execute receives the TouchEventArgs, so a
                // command that tests its parameter sees different values in the two calls.
                if (Value != null && Value.CanExecute(null))
                {
                    Value.Execute(e);
                }
            }

            /// <summary>
            /// Matches by type, including subclasses: Slider, anything derived from ButtonBase
            /// (buttons, check boxes, toggle and repeat buttons), TextBoxBase (TextBox,
            /// RichTextBox) and PasswordBox. A source that is not a FrameworkElement returns false.
            /// </summary>
            private static Boolean IsFormControl(object control)
            {
                FrameworkElement fe = control as FrameworkElement;
                if (fe == null)
                    return false;

                Type t = fe.GetType();
                return typeof(Slider).IsAssignableFrom(t) ||
                  typeof(ButtonBase).IsAssignableFrom(t) ||
                  typeof(TextBoxBase).IsAssignableFrom(t) ||
                  typeof(PasswordBox).IsAssignableFrom(t);
            }
        }

        #endregion

        #region TouchDown

        /// <summary>
        /// Mirrors the touch-up section for PreviewTouchDown, with its own helper property, so the
        /// up and down commands and their flags stay independent on the same element.
        /// </summary>
        private static readonly DependencyProperty TouchDownCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("TouchDownCommandBehavior",
             typeof(TouchDownCommandBehavior),
             typeof(TouchBehaviors),
             new PropertyMetadata(null));

        private static readonly DependencyProperty TouchDownCommandProperty =
            DependencyProperty.RegisterAttached("TouchDownCommand",
            typeof(ICommand), typeof(TouchBehaviors),
            new PropertyMetadata(new PropertyChangedCallback(OnTouchDownCommandChanged)));

        public static ICommand GetTouchDownCommand(FrameworkElement target)
        {
            return (ICommand)target.GetValue(TouchDownCommandProperty);
        }

        public static void SetTouchDownCommand(FrameworkElement target, ICommand value)
        {
            target.SetValue(TouchDownCommandProperty, value);
        }

        /// <summary>
        /// Applies to the touch-down helper only; it does not affect the touch-up command's
        /// IgnoreControls.
        /// </summary>
        private static readonly DependencyProperty IgnoreControlsOnDownProperty =
            DependencyProperty.RegisterAttached("IgnoreControlsOnDown",
            typeof(bool), typeof(TouchBehaviors),
            new PropertyMetadata(new PropertyChangedCallback(OnIgnoreControlsOnDownChanged)));

        public static bool GetIgnoreControlsOnDown(FrameworkElement target)
        {
            return (bool)target.GetValue(IgnoreControlsOnDownProperty);
        }

        public static void SetIgnoreControlsOnDown(FrameworkElement target, bool value)
        {
            target.SetValue(IgnoreControlsOnDownProperty, value);
        }

        private static void OnTouchDownCommandChanged(
            DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement target = o as FrameworkElement;

            TouchDownCommandBehavior behavior = GetOrCreateTouchDownCommandBehavior(target);

            if (e.OldValue == null && e.NewValue != null)
            {
                //New TouchLeftButtonDownCommand behavior
                behavior.Attach();
                behavior.Value = (ICommand)e.NewValue;
                target.SetValue(TouchDownCommandBehaviorProperty, behavior);

            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                //Old TouchLeftButtonDownCommand behavior
                behavior.Detach();
                target.SetValue(TouchDownCommandBehaviorProperty, null);
            }
            else if (e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
            }
        }

        /// <summary>
        /// Follows the same ordering rule as the touch-up flag: the helper is stored right away, so
        /// a command set later reuses it with this flag.
        /// </summary>
        private static void OnIgnoreControlsOnDownChanged(
          DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement target = o as FrameworkElement;

            TouchDownCommandBehavior behavior = GetOrCreateTouchDownCommandBehavior(target);

            if (e.NewValue != null)
            {
                behavior.IgnoreControls = (bool)e.NewValue;
                target.SetValue(TouchDownCommandBehaviorProperty, behavior);
            }
            else
            {
                target.SetValue(TouchDownCommandBehaviorProperty, null);
            }
        }

        private static TouchDownCommandBehavior GetOrCreateTouchDownCommandBehavior(
            FrameworkElement target)
        {
            TouchDownCommandBehavior behavior =
              target.GetValue(TouchDownCommandBehaviorProperty) as TouchDownCommandBehavior;

            if (behavior == null)
            {
                behavior = new TouchDownCommandBehavior();
                behavior.Target = target;
            }
            return behavior;
        }

        public class TouchDownCommandBehavior
        {
            public FrameworkElement Target { get; set; }
            public ICommand Value { get; set; }
            public Boolean IgnoreControls { get; set; }

            public void Attach()
            {
                Target.PreviewTouchDown += OnTouchLeftButtonDown;
            }

            public void Detach()
            {
                Target.PreviewTouchDown -= OnTouchLeftButtonDown;
            }

            /// <summary>
            /// Uses the same filter as on touch up: with IgnoreControls on, a touch on a control,
            /// or on an element directly inside a control's template, skips the command. Otherwise
            /// CanExecute(null) gates Execute with the event args.
            /// </summary>
            private void OnTouchLeftButtonDown(Object sender, TouchEventArgs e)
            {
                if (IgnoreControls && e.OriginalSource != null && IsFormControl(e.OriginalSource))
                    return;

                if (IgnoreControls && e.OriginalSource != null && e.OriginalSource is FrameworkElement)
                {
                    FrameworkElement e1 = e.OriginalSource as FrameworkElement;
                    if (e1.TemplatedParent != null && IsFormControl(e1.TemplatedParent))
                        return;
                }

                if (Value != null && Value.CanExecute(null))
                {
                    Value.Execute(e);
                }
            }

            private static Boolean IsFormControl(object control)
            {
                FrameworkElement fe = control as FrameworkElement;
                if (fe == null)
                    return false;

                Type t = fe.GetType();
                return typeof(Slider).IsAssignableFrom(t) ||
                  typeof(ButtonBase).IsAssignableFrom(t) ||
                  typeof(TextBoxBase).IsAssignableFrom(t) ||
                  typeof(PasswordBox).IsAssignableFrom(t);
            }
        }

        #endregion

        #region Manipulation

        /// <summary>
        /// Holds the per-element ZoomCommandBehavior that owns the manipulation event
        /// subscriptions.
        /// </summary>
        private static readonly DependencyProperty ZoomCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("ZoomCommandBehavior",
             typeof(ZoomCommandBehavior),
             typeof(TouchBehaviors),
             new PropertyMetadata(null));

        private static readonly DependencyProperty ZoomCommandProperty =
            DependencyProperty.RegisterAttached("ZoomCommand",
            typeof(ICommand), typeof(TouchBehaviors),
            new PropertyMetadata(new PropertyChangedCallback(OnZoomCommandChanged)));

        public static ICommand GetZoomCommand(FrameworkElement target)
        {
            return (ICommand)target.GetValue(ZoomCommandProperty);
        }

        public static void SetZoomCommand(FrameworkElement target, ICommand value)
        {
            target.SetValue(ZoomCommandProperty, value);
        }

        /// <summary>
        /// Attaches the three manipulation handlers when a command first arrives and removes them
        /// when it is cleared; replacing a command only updates Value.
        /// </summary>
        private static void OnZoomCommandChanged(
            DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement target = o as FrameworkElement;

            ZoomCommandBehavior behavior = GetOrCreateZoomCommandBehavior(target);

            if (e.OldValue == null && e.NewValue != null)
            {
                //New ZoomCommand behavior
                behavior.Attach();
                behavior.Value = (ICommand)e.NewValue;
                target.SetValue(ZoomCommandBehaviorProperty, behavior);

            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                //Old ZoomCommand behavior
                behavior.Detach();
                target.SetValue(ZoomCommandBehaviorProperty, null);
            }
            else if (e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
            }
        }

        private static ZoomCommandBehavior GetOrCreateZoomCommandBehavior(
            FrameworkElement target)
        {
            ZoomCommandBehavior behavior =
              target.GetValue(ZoomCommandBehaviorProperty) as ZoomCommandBehavior;

            if (behavior == null)
            {
                behavior = new ZoomCommandBehavior();
                behavior.Target = target;
            }
            return behavior;
        }

        /// <summary>
        /// WPF raises manipulation events only when IsManipulationEnabled is true on the element,
        /// so the zoom needs that set alongside the command.
        /// </summary>
        public class ZoomCommandBehavior
        {
            public FrameworkElement Target { get; set; }
            public ICommand Value { get; set; }

            public void Attach()
            {
                Target.ManipulationStarted += OnManipulationStarted;
                Target.ManipulationCompleted += OnManipulationCompleted;
                Target.ManipulationDelta += OnManipulationDelta;
            }

            /// <summary>
            /// Scales the element about its visual centre. The centre is taken in local coordinates
            /// and pushed through the current matrix, so ScaleAt keeps it fixed on screen. Example:
            /// a 200 by 100 element with an identity matrix has focus (100, 50); a delta scale of
            /// 1.1 gives M11 1.1 and OffsetX -10, and on the next delta the centre maps back to
            /// (100, 50). Only Scale is used; translation and rotation in the delta are ignored.
            /// </summary>
            private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
            {
                var context = (e.Source as FrameworkElement);
                if (context != null)
                {
                    var transform = e.DeltaManipulation;
                    // The element's RenderTransform must be a MatrixTransform, or this cast
                    // throws. Matrix is a struct, so ceMatrix is a copy, and only assigning the
                    // new transform below applies the change.
                    var ceMatrix = ((MatrixTransform)context.RenderTransform).Matrix;

                    var focus = new Point(context.ActualWidth / 2, context.ActualHeight / 2);
                    focus = ceMatrix.Transform(focus);

                    ceMatrix.ScaleAt(transform.Scale.X, transform.Scale.Y, focus.X, focus.Y);
                    context.RenderTransform = new MatrixTransform(ceMatrix);

                    // Marking the delta handled stops elements further along the route from also
                    // reacting to it.
                    e.Handled = true;
                }
            }

            private void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
            {
            }

            private void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
            {
            }

            /// <summary>
            /// Removes the same three handlers Attach added, using this instance's delegates.
            /// </summary>
            public void Detach()
            {
                Target.ManipulationStarted -= OnManipulationStarted;
                Target.ManipulationCompleted -= OnManipulationCompleted;
                Target.ManipulationDelta -= OnManipulationDelta;
            }
        }

        #endregion
    }
}
