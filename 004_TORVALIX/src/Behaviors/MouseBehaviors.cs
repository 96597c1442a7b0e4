#region
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
#endregion

namespace TORVALIX.Behaviors {
    /// <summary>
    /// Attached properties that bind an ICommand to mouse events; each event kind keeps a hidden
    /// per-element behavior object in a private attached property, so the same instance is found
    /// again on later changes.
    /// </summary>
    public static class MouseBehaviors {
        // The behavior is a separate class
        public class SingleClickCommandBehaviorBehavior {
            /// <summary>
            /// The element whose events are hooked; set once when the behavior is created and never
            /// reassigned.
            /// </summary>
            public FrameworkElement Target { get; set; }

            /// <summary>
            /// Executed without a CanExecute check; it must be non-null whenever the handler is
            /// hooked.
            /// </summary>
            public ICommand Value { get; set; }

            public Object Parameter { get; set; }

            // This method is called by the behavior attachment logic in the main class
            // Here just hook the Click event of the target (how I choosed to implement a click like
            // behavior, this method can be used to bind to any event)
            public void Attach()
            {
                // Fires on the tunnelling preview phase, so the command runs even when a child
                // control marks the bubbling MouseLeftButtonUp as handled.
                Target.PreviewMouseLeftButtonUp += OnMouseUp;
            }

            public void Detach()
            {
                Target.PreviewMouseLeftButtonUp -= OnMouseUp;
            }

            // The actual handler of the click event calls the command
            private void OnMouseUp(object sender, MouseButtonEventArgs e)
            {
                //Focusable element on the current screen (see LastElementNavigationBehavior) - not on a dialog 
                FocusManager.SetFocusedElement(Application.Current.MainWindow, Target);
                // Runs on every left button release over the element, whether or not the press
                // also started there.
                Value.Execute(Parameter);
            }
        }

        // Declare the "behavior" attached property
        private static readonly DependencyProperty SingleClickCommandBehaviorBehaviorProperty =
            DependencyProperty.RegisterAttached(
                "SingleClickCommandBehaviorBehavior",
                typeof (SingleClickCommandBehaviorBehavior),
                typeof (MouseBehaviors),
                new PropertyMetadata(null)
                );

        /// <summary>
        /// Returns only the command; the parameter is kept separately under
        /// SingleClickCommandParameter.
        /// </summary>
        public static ICommand GetSingleClickCommandBehavior(FrameworkElement target)
        {
            return (ICommand) target.GetValue(SingleClickCommandBehaviorProperty);
        }

        public static void SetSingleClickCommandBehavior(FrameworkElement target, ICommand value)
        {
            target.SetValue(SingleClickCommandBehaviorProperty, value);
        }

        private static readonly DependencyProperty SingleClickCommandBehaviorProperty =
            DependencyProperty.RegisterAttached(
                "SingleClickCommandBehavior",
                typeof (ICommand),
                typeof (MouseBehaviors),
                new PropertyMetadata(OnSingleClickCommandBehaviorChanged)
                );

        /// <summary>
        /// Only the null-to-command transition hooks the event; swapping one command for another
        /// just replaces Value, so the handler is never hooked twice.
        /// </summary>
        private static void OnSingleClickCommandBehaviorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            // Reuses the stored behavior when present, so a parameter that was set earlier keeps
            // its value.
            var behavior = GetOrCreateSingleClickCommandBehaviorBehavior(fe);

            // Hook and unhook the target's Click event
            if ((e.OldValue == null) && (e.NewValue != null))
            {
                behavior.Value = (ICommand) e.NewValue;
                // Storing the behavior before Attach lets a later Detach find this same instance;
                // a new instance would unsubscribe a handler it never added.
                fe.SetValue(SingleClickCommandBehaviorBehaviorProperty, behavior);
                behavior.Attach();
            }
            else if ((e.OldValue != null) && (e.NewValue != null))
            {
                behavior.Value = (ICommand) e.NewValue;
            }
            else if ((e.OldValue != null) && (e.NewValue == null))
            {
                // Clearing the stored behavior means a later non-null command builds a new one
                // with no parameter.
                fe.SetValue(SingleClickCommandBehaviorBehaviorProperty, null);
                behavior.Detach();
            }
        }

        #region Parameter property

        public static object GetSingleClickCommandParameter(FrameworkElement target)
        {
            return target.GetValue(SingleClickCommandParameterProperty);
        }

        public static void SetSingleClickCommandParameter(FrameworkElement target, object value)
        {
            target.SetValue(SingleClickCommandParameterProperty, value);
        }

        private static readonly DependencyProperty SingleClickCommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "SingleClickCommandParameter",
                typeof (object),
                typeof (MouseBehaviors),
                new PropertyMetadata(OnSingleClickCommandParameterChanged)
                );

        /// <summary>
        /// A null parameter is copied into the behavior, which keeps its command and its hooked
        /// handler.
        /// </summary>
        private static void OnSingleClickCommandParameterChanged(DependencyObject o,
                                                                 DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateSingleClickCommandBehaviorBehavior(fe);

            // A non-null parameter is copied into the behavior and the behavior is stored, which
            // also creates it when the parameter is set before the command.
            if (e.NewValue != null)
            {
                behavior.Parameter = e.NewValue;
                fe.SetValue(SingleClickCommandBehaviorBehaviorProperty, behavior);
            }
            else
            {
                behavior.Parameter = null;
            }
        }

        /// <summary>
        /// The returned behavior is not stored here; callers decide whether to store it.
        /// </summary>
        private static SingleClickCommandBehaviorBehavior GetOrCreateSingleClickCommandBehaviorBehavior(
            FrameworkElement target)
        {
            var behavior = target.GetValue(SingleClickCommandBehaviorBehaviorProperty) as SingleClickCommandBehaviorBehavior;

            if (behavior == null)
            {
                behavior = new SingleClickCommandBehaviorBehavior();
                behavior.Target = target;
            }

            return behavior;
        }

        #endregion

        public static ICommand GetMouseLeaveCommand(FrameworkElement target)
        {
            return (ICommand)target.GetValue(MouseLeaveCommandProperty);
        }

        public static void SetMouseLeaveCommand(FrameworkElement target, ICommand value)
        {
            target.SetValue(MouseLeaveCommandProperty, value);
        }

        private static readonly DependencyProperty MouseLeaveCommandBehaviorProperty =
            DependencyProperty.RegisterAttached(
                "MouseLeaveCommandBehavior",
                typeof(MouseLeaveCommandBehavior),
                typeof(MouseBehaviors),
                new PropertyMetadata(null));

        private static readonly DependencyProperty MouseLeaveCommandProperty =
            DependencyProperty.RegisterAttached(
                "MouseLeaveCommand",
                typeof(ICommand),
                typeof(MouseBehaviors),
                new PropertyMetadata(OnMouseLeaveCommandChanged));

        /// <summary>
        /// The same three-way transition logic as the single click command: attach on first set,
        /// replace on change, detach on clear.
        /// </summary>
        private static void OnMouseLeaveCommandChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateBehavior(fe);
            // Hook and unhook the target's MouseLeave event
            if ((e.OldValue == null) && (e.NewValue != null))
            {
                // Attaching before Value is set is harmless because MouseLeave cannot fire while
                // this handler runs on the UI thread.
                behavior.Attach();
                behavior.Value = (ICommand)e.NewValue;
                fe.SetValue(MouseLeaveCommandBehaviorProperty, behavior);
            }
            else if ((e.OldValue != null) && (e.NewValue != null))
            {
                behavior.Value = (ICommand)e.NewValue;
            }
            else if ((e.OldValue != null) && (e.NewValue == null))
            {
                behavior.Detach();
                fe.SetValue(MouseLeaveCommandBehaviorProperty, null);
            }

        }
        
        // the behavior is a separate class
        public class MouseLeaveCommandBehavior
        {
            public FrameworkElement Target { get; set; }

            public ICommand Value { get; set; }

            // this method is called by the behavior attachment logic in the main class.
            // here we hook the MouseLeave event of the target(how I chose to implement a mouse like
            // behavior, this method can be used to bind to any event)
            public void Attach()
            {
                Target.MouseLeave += OnMouseLeave;
            }

            public void Detach()
            {
                Target.MouseLeave -= OnMouseLeave;
            }

            // the actual handler of the mouse leave event calls the command
            private void OnMouseLeave(Object sender, MouseEventArgs e)
            {
                // Both CanExecute and Execute receive null; this behavior has no parameter
                // property.
                if(Value.CanExecute(null))
                Value.Execute(null);
            }
        }

        // creates a new object if there isn't one for a specific target framework element
        private static MouseLeaveCommandBehavior GetOrCreateBehavior(FrameworkElement target)
        {
            // An element without a stored behavior gets a new, unstored instance each call.
            var behavior = target.GetValue(MouseLeaveCommandBehaviorProperty)
                           as MouseLeaveCommandBehavior;

            if (behavior == null)
            {
                behavior = new MouseLeaveCommandBehavior();
                // create a new behavior and associate it with the target
                behavior.Target = target;
            }

            return behavior;
        }



        // Creates first - command Setters and Getters for a command to execute, connects them to the static methods, and connect to behavior
        public static ICommand GetMouseEnterCommand(FrameworkElement target)
        {
            return (ICommand)target.GetValue(MouseEnterCommandProperty);
        }

        public static void SetMouseEnterCommand(FrameworkElement target, ICommand value)
        {
            target.SetValue(MouseEnterCommandProperty, value);
        }

        #region Parameter property

        public static object GetMouseEnterCommandParameter(FrameworkElement target)
        {
            return target.GetValue(MouseEnterCommandParameterProperty);
        }

        public static void SetMouseEnterCommandParameter(FrameworkElement target, object value)
        {
            target.SetValue(MouseEnterCommandParameterProperty, value);
        }

        // Creates a second command parameter setter and getter, connects to static voids, and connects to behavior
        private static readonly DependencyProperty MouseEnterCommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "MouseEnterCommandParameter",
                typeof(object),
                typeof(MouseBehaviors),
                new PropertyMetadata(OnMouseEnterCommandParameterChanged)
                );

        /// <summary>
        /// Parameter changes follow the single click pattern, so the enter command may be set
        /// before or after its parameter.
        /// </summary>
        private static void OnMouseEnterCommandParameterChanged(DependencyObject o,
                                                                 DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateEnterBehavior(fe);

            if (e.NewValue != null)
            {
                behavior.Parameter = e.NewValue;
                fe.SetValue(MouseEnterCommandBehaviorProperty, behavior);
            }
            else
            {
                behavior.Parameter = null;
            }
        }

        // acquire the behavior for voids below
        private static readonly DependencyProperty MouseEnterCommandBehaviorProperty = DependencyProperty.RegisterAttached(
            "MouseEnterCommandBehavior", typeof(MouseEnterCommandBehavior), typeof(MouseBehaviors), new PropertyMetadata(null));

        // launch MouseEntered and MouseMove on event changed
        private static readonly DependencyProperty MouseEnterCommandProperty = DependencyProperty.RegisterAttached("MouseEnterCommand",
            typeof(ICommand), typeof(MouseBehaviors), new PropertyMetadata(OnMouseEnterCommandChanged));

        /// <summary>
        /// Hooks MouseEnter together with PreviewMouseMove; both are unhooked together on clear.
        /// </summary>
        private static void OnMouseEnterCommandChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateEnterBehavior(fe);

            // Hook and unhook the targets mouse entered and mouse move event
            if ((e.OldValue == null) && (e.NewValue != null))
            {
                behavior.Attach();
                behavior.Value = (ICommand)e.NewValue;
                fe.SetValue(MouseEnterCommandBehaviorProperty, behavior);
            }
            else if ((e.OldValue != null) && (e.NewValue != null))
            {
                behavior.Value = (ICommand)e.NewValue;
            }
            else if ((e.OldValue != null) && (e.NewValue == null))
            {
                behavior.Detach();
                fe.SetValue(MouseEnterCommandBehaviorProperty, null);
            }
        }

        // creates a new enter behavior if there isn't one for the target framework element
        private static MouseEnterCommandBehavior GetOrCreateEnterBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(MouseEnterCommandBehaviorProperty) as MouseEnterCommandBehavior;

            if (behavior == null)
            {
                behavior = new MouseEnterCommandBehavior();
                behavior.Target = target;
            }

            return behavior;
        }

        // The MouseEnter Commad behavior is an extra class
        public class MouseEnterCommandBehavior
        {
            public FrameworkElement Target { get; set; }

            public ICommand Value { get; set; }

            public Object Parameter { get; set; }

            // This method is called by the behavior attachment logic in the main class - hooks MouseEnter and MouseMove events
            public void Attach()
            {
                Target.MouseEnter += OnMouseEnter;
                Target.PreviewMouseMove += OnPreviewMouseMove;
            }

            public void Detach()
            {
                Target.MouseEnter -= OnMouseEnter;
                Target.PreviewMouseMove -= OnPreviewMouseMove;
            }

            /// <summary>
            /// Set on the first MouseEnter and never reset, so after one enter the move handler
            /// stops firing the command.
            /// </summary>
            private bool _isMouseEntered = false;

            // The actual handler of the mouse enter event sets local mouse entered to true then if command can be executed executes command
            private void OnMouseEnter(object sender, MouseEventArgs e)
            {
                _isMouseEntered = true;

                // The command runs with the stored Parameter, which is null until
                // MouseEnterCommandParameter is set.
                if (Value.CanExecute(Parameter))
                {
                    Value.Execute(Parameter);
                }
            }

            // For situations that a user dismisses a dialog therefore mouse doesn't receive the mouseenter event, yet the clients mouse will still be over a different control and will probably just move a little bit
            private void OnPreviewMouseMove(object sender, MouseEventArgs e)
            {
                // Until MouseEnter has fired, every preview mouse move over the element executes
                // the command, not just the first one.
                if (!_isMouseEntered && Value.CanExecute(Parameter))
                {
                    Value.Execute(Parameter);
                }
            }
        }
        #endregion

        #region Mouse Up
        public static ICommand GetMouseUpCommand(FrameworkElement target)
        {
            return (ICommand) target.GetValue(MouseUpCommandProperty);
        }

        public static void SetMouseUpCommand(FrameworkElement target, ICommand value)
        {
            target.SetValue(MouseUpCommandProperty, value);
        }

        /// <summary>
        /// Throws when the value is unset only if the default is not a bool; the registration gives
        /// no default, so the bool default is false.
        /// </summary>
        public static bool GetIgnoreControls(FrameworkElement target)
        {
            return (bool) target.GetValue(IgnoreControlsProperty);
        }

        public static void SetIgnoreControls(FrameworkElement target, bool value)
        {
            target.SetValue(IgnoreControlsProperty, value);
        }

        private static readonly DependencyProperty MouseUpCommandBehaviorProperty = DependencyProperty.RegisterAttached(
            "MouseUpCommandBehavior", typeof (MouseUpCommandBehavior), typeof (MouseBehaviors), new PropertyMetadata(null));

        private static readonly DependencyProperty MouseUpCommandProperty = DependencyProperty.RegisterAttached("MouseUpCommand",
            typeof (ICommand), typeof (MouseBehaviors), new PropertyMetadata(OnMouseUpCommandChanged));

        private static readonly DependencyProperty IgnoreControlsProperty = DependencyProperty.RegisterAttached("IgnoreControls",
                                                                                                         typeof (bool),
                                                                                                         typeof (MouseBehaviors
                                                                                                             ),
                                                                                                         new PropertyMetadata
                                                                                                             (OnIgnoreControlsChanged));
        private static void OnMouseUpCommandChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateMouseUpCommandBehavior(fe);
            // Hook and unhook the target's MouseLeftButtonUp event
            if ((e.OldValue == null) && (e.NewValue != null))
            {
                behavior.Attach();
                behavior.Value = (ICommand) e.NewValue;

                fe.SetValue(MouseUpCommandBehaviorProperty, behavior);
            }
            else if ((e.OldValue != null) && (e.NewValue != null))
            {
                behavior.Value = (ICommand) e.NewValue;
            }
            else if ((e.OldValue != null) && (e.NewValue == null))
            {
                behavior.Detach();
                fe.SetValue(MouseUpCommandBehaviorProperty, null);
            }
        }

        /// <summary>
        /// Setting IgnoreControls first creates and stores the behavior without attaching it; the
        /// command setter later attaches that same stored instance.
        /// </summary>
        private static void OnIgnoreControlsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateMouseUpCommandBehavior(fe);

            // A bool from the property system is never null here, so the else branch only runs if
            // the value is explicitly cleared to null.
            if (e.NewValue != null)
            {
                behavior.IgnoreControls = (bool) e.NewValue;
                fe.SetValue(MouseUpCommandBehaviorProperty, behavior);
            }
            else
            {
                fe.SetValue(MouseUpCommandBehaviorProperty, null);
            }
        }

        private static MouseUpCommandBehavior GetOrCreateMouseUpCommandBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(MouseUpCommandBehaviorProperty) as MouseUpCommandBehavior;

            if (behavior == null)
            {
                behavior = new MouseUpCommandBehavior();
                behavior.Target = target;
            }

            return behavior;
        }


        // the behavior is a separate class
        public class MouseUpCommandBehavior
        {
            /// <summary>
            /// Element whose preview left button release is watched.
            /// </summary>
            public FrameworkElement Target { get; set; }

            public ICommand Value { get; set; }

            public bool IgnoreControls { get; set; }

            // this method is called by the behavior attachment logic in the main class.
            // here we hook the MouseLeftButtonEvent event of the target(how I chose to implement a mouse up like
            // behavior, this method can be used to bind to any event)
            public void Attach()
            {
                Target.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
            }

            public void Detach()
            {
                Target.PreviewMouseLeftButtonUp -= OnMouseLeftButtonUp;
            }

            // the actual handler of the mouse up event calls the command
            private void OnMouseLeftButtonUp(Object sender, MouseEventArgs e)
            {
                // The clicked element itself is a slider, button, text box or password box: the
                // release is left to that control.
                if (IgnoreControls && e.OriginalSource != null && IsFormControl(e.OriginalSource))
                {
                    return;
                }

                // Clicks on parts of a control template are caught through TemplatedParent; for
                // example, a thumb inside a Slider template has that Slider as TemplatedParent.
                if (IgnoreControls && e.OriginalSource != null && e.OriginalSource is FrameworkElement)
                {
                    var fe = e.OriginalSource as FrameworkElement;

                    // Only the direct templated parent is checked; a part nested two template
                    // levels deep is not skipped.
                    if (fe.TemplatedParent != null && IsFormControl(fe.TemplatedParent))
                    {
                        return;
                    }
                }

                // CanExecute is asked with null, but Execute receives the mouse event args as its
                // parameter.
                if (Value != null && Value.CanExecute(null))
                {
                    Value.Execute(e);
                }
            }

            /// <summary>
            /// ButtonBase covers buttons, toggle buttons, check boxes and radio buttons;
            /// TextBoxBase covers TextBox and RichTextBox.
            /// </summary>
            private static bool IsFormControl(object control)
            {
                var control1 = control as FrameworkElement;

                if (control1 != null)
                {
                    var type = control1.GetType();

                    return typeof (Slider).IsAssignableFrom(type)
                           || typeof (ButtonBase).IsAssignableFrom(type)
                           || typeof (TextBoxBase).IsAssignableFrom(type)
                           || typeof (PasswordBox).IsAssignableFrom(type);
                }

                return false;
            }
        }
        #endregion

        #region MouseDownCommandBehavior
        private static readonly DependencyProperty MouseDownCommandBehaviorProperty =
          DependencyProperty.RegisterAttached(
           "MouseDownCommandBehavior", typeof(MouseBehaviors.MouseDownCommandBehavior), typeof(MouseBehaviors), new PropertyMetadata(null));

        // Establish properties for MouseDown

        public static ICommand GetMouseDownCommand(FrameworkElement target)
        {
            return (ICommand)target.GetValue(MouseDownCommandProperty);
        }

        public static void SetMouseDownCommand(FrameworkElement target, ICommand value)
        {
            target.SetValue(MouseDownCommandProperty, value);
        }

        private static readonly DependencyProperty MouseDownCommandProperty =
          DependencyProperty.RegisterAttached(
           "MouseDownCommand", typeof(ICommand), typeof(MouseBehaviors), new PropertyMetadata(OnMouseDownCommandChanged));


        /// <summary>
        /// The same transition logic as the mouse up command, applied to the preview left button
        /// press.
        /// </summary>
        private static void OnMouseDownCommandChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateMouseDownCommandBehavior(fe);
            // Hook and unhook the target's MouseLeftButtonDown event
            if ((e.OldValue == null) && (e.NewValue != null))
            {
                behavior.Attach();
                behavior.Value = (ICommand)e.NewValue;

                fe.SetValue(MouseDownCommandBehaviorProperty, behavior);
            }
            else if ((e.OldValue != null) && (e.NewValue != null))
            {
                behavior.Value = (ICommand)e.NewValue;
            }
            else if ((e.OldValue != null) && (e.NewValue == null))
            {
                behavior.Detach();
                fe.SetValue(MouseDownCommandBehaviorProperty, null);
            }
        }


        // determine whether down event is on a control
        public static bool GetIgnoreControlsOnDown(FrameworkElement target)
        {
            return (bool)target.GetValue(IgnoreControlsOnDownProperty);
        }

        public static void SetIgnoreControlsOnDown(FrameworkElement target, bool value)
        {
            target.SetValue(IgnoreControlsOnDownProperty, value);
        }

        private static readonly DependencyProperty IgnoreControlsOnDownProperty = DependencyProperty.RegisterAttached("IgnoreControlsOnDown",
                                                                                                         typeof(bool),
                                                                                                         typeof(MouseBehaviors
                                                                                                             ),
                                                                                                         new PropertyMetadata
                                                                                                             (OnIgnoreControlsOnDownChanged));

        // When the dependency property changes
        private static void OnIgnoreControlsOnDownChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateMouseDownCommandBehavior(fe);

            if (e.NewValue != null)
            {
                behavior.IgnoreControls = (bool)e.NewValue;
                fe.SetValue(MouseDownCommandBehaviorProperty, behavior);
            }
            else
            {
                fe.SetValue(MouseDownCommandBehaviorProperty, null);
            }
        }

        // Build something to actually create the new instance. 
        private static MouseDownCommandBehavior GetOrCreateMouseDownCommandBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(MouseDownCommandBehaviorProperty) as MouseDownCommandBehavior;

            if (behavior == null)
            {
                behavior = new MouseDownCommandBehavior();   
                behavior.Target = target;
            }

            return behavior;
        }

        // the behavior is a separate class
        public class MouseDownCommandBehavior
        {
            public FrameworkElement Target { get; set; }

            public ICommand Value { get; set; }

            public bool IgnoreControls { get; set; }

            // this method is called by the behavior attachment logic in the main class.
            // here we hook the MouseLeftButtonEvent event of the target(how I chose to implement a mouse down like
            // behavior, this method can be used to bind to any event)
            public void Attach()
            {
                Target.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
            }

            public void Detach()
            {
                Target.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
            }

            // the actual handler of the mouse down event calls the command
            private void OnMouseLeftButtonDown(Object sender, MouseEventArgs e)
            {
                if (IgnoreControls && e.OriginalSource != null && IsFormControl(e.OriginalSource))
                {
                    return;
                }

                if (IgnoreControls && e.OriginalSource != null && e.OriginalSource is FrameworkElement)
                {
                    var fe = e.OriginalSource as FrameworkElement;

                    if (fe.TemplatedParent != null && IsFormControl(fe.TemplatedParent))
                    {
                        return;
                    }
                }

                // Execute receives the MouseEventArgs so the command can read position or source.
                if (Value != null && Value.CanExecute(null))
                {
                    Value.Execute(e);
                }
            }

            // identify whether the control is a form control
            private static bool IsFormControl(object control)
            {
                var control1 = control as FrameworkElement;

                if (control1 != null)
                {
                    var type = control1.GetType();

                    return typeof(Slider).IsAssignableFrom(type)
                        || typeof(ButtonBase).IsAssignableFrom(type)
                        || typeof(TextBoxBase).IsAssignableFrom(type)
                        || typeof(PasswordBox).IsAssignableFrom(type);
                }

                return false;
            }
        }
        #endregion

        #region MouseMoveCommandBehavior
        private static readonly DependencyProperty MouseMoveCommandBehaviorProperty =
          DependencyProperty.RegisterAttached(
           "MouseMoveCommandBehavior", typeof(MouseBehaviors.MouseMoveCommandBehavior), typeof(MouseBehaviors), new PropertyMetadata(null));

        public static ICommand GetMouseMoveCommand(FrameworkElement target)
        {
            return (ICommand)target.GetValue(MouseMoveCommandProperty);
        }

        public static void SetMouseMoveCommand(FrameworkElement target, ICommand value)
        {
            target.SetValue(MouseMoveCommandProperty, value);
        }

        private static readonly DependencyProperty MouseMoveCommandProperty =
          DependencyProperty.RegisterAttached(
           "MouseMoveCommand", typeof(ICommand), typeof(MouseBehaviors), new PropertyMetadata(OnMouseMoveCommandChanged));

        /// <summary>
        /// Hooks PreviewMouseMove only on the first non-null command; clearing unhooks it.
        /// </summary>
        private static void OnMouseMoveCommandChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var fe = o as FrameworkElement;
            var behavior = GetOrCreateMouseMoveBehavior(fe);
            // Hook and unhook the target's MouseMove event
            if ((e.OldValue == null) && (e.NewValue != null))
            {
                behavior.Attach();
                behavior.Value = (ICommand)e.NewValue;

                fe.SetValue(MouseMoveCommandBehaviorProperty, behavior);
            }
            else if ((e.OldValue != null) && (e.NewValue != null))
            {
                behavior.Value = (ICommand)e.NewValue;
            }
            else if ((e.OldValue != null) && (e.NewValue == null))
            {
                behavior.Detach();
                fe.SetValue(MouseMoveCommandBehaviorProperty, null);
            }
        }

        // Build something to actually create the new instance. 
        private static MouseMoveCommandBehavior GetOrCreateMouseMoveBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(MouseMoveCommandBehaviorProperty) as MouseMoveCommandBehavior;

            if (behavior == null)
            {
                behavior = new MouseMoveCommandBehavior();
                behavior.Target = target;
            }

            return behavior;
        }

        // the behavior is a separate class
        public class MouseMoveCommandBehavior
        {
            public FrameworkElement Target { get; set; }

            public ICommand Value { get; set; }

            // this method is called by the behavior attachment logic in the main class.
            // here we hook the MouseMove event of the target(how I chose to implement a mouse move like
            // behavior, this method can be used to bind to any event)
            public void Attach()
            {
                Target.PreviewMouseMove += OnMouseMove;
            }

            public void Detach()
            {
                Target.PreviewMouseMove -= OnMouseMove;
            }

            // the actual handler of the mouse move event calls the command
            private void OnMouseMove(Object sender, MouseEventArgs e)
            {
                // Fires on every preview move over the element and its children; each call passes
                // the event args.
                if (Value!=null && Value.CanExecute(null))
                    Value.Execute(e);
            }
        }
        #endregion
    }
}
