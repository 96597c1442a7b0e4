/*
 * Lets XAML attach an ICommand to any FrameworkElement so that pressing Return, Escape or Delete,
 * or releasing a Ctrl key, on that element runs the command. Each key has a public get/set pair
 * over an attached ICommand property whose change callback looks up or creates a small handler
 * object, stores it on the element in a private attached property, and subscribes or unsubscribes
 * it from the element's key events. Because the handler lives on the element, later changes of
 * command or parameter update the same instance. Return also has a parameter property that feeds
 * the same handler.
 */
using System.Windows;
using System.Windows.Input;

namespace TORVALIX.Behaviors
{
    public static class KeyBehaviors
    {
        //Responsible for invoking a command on the DependencyObject when a RETURN event is detected
        public static ICommand GetReturnCommandBehavior(FrameworkElement target)
        {
            // Returns null when the property was never set, since it is registered without a
            // default value.
            return (ICommand) target.GetValue(ReturnCommandBehaviorProperty);
        }

        public static void SetReturnCommandBehavior(FrameworkElement target, ICommand value)
        {
            // WPF calls OnReturnCommandBehaviorChanged only when the new value differs from the
            // old one, so setting the same command twice does nothing.
            target.SetValue(ReturnCommandBehaviorProperty, value);
        }

        public static object GetReturnCommandParameter(FrameworkElement target)
        {
            return target.GetValue(ReturnCommandParameterProperty);
        }

        public static void SetReturnCommandParameter(FrameworkElement target, object value)
        {
            target.SetValue(ReturnCommandParameterProperty, value);
        }

        /// <summary>
        /// Per-element state for the Return key: the element it listens on, the command to run and
        /// the argument to pass. One instance is kept on each element through
        /// ReturnCommandBehaviorBehaviorProperty.
        /// </summary>
        public class ReturnCommandBehaviorBehavior
        {
            public FrameworkElement Target
            {
                get; set;
            }
            public ICommand Value
            {
                get; set;
            }
            public object Parameter
            {
                get; set;
            }

            public void Attach()
            {
                // Each call adds another subscription, so the change callback calls this only on
                // the transition from no command to a command.
                Target.KeyDown += OnKeyDown;
            }

            public void Detach()
            {
                // Removes only the handler of this same instance, so it must be called on the
                // object that Attach was called on; the change callback guarantees this by
                // fetching the stored instance.
                Target.KeyDown -= OnKeyDown;
            }

            void OnKeyDown(object sender, KeyEventArgs e)
            {
                // Any other key passes through untouched.
                if (e.Key == Key.Return)
                {
                    // Sets the main window's logical focus to the target before the command runs,
                    // so the command executes with the target as that scope's focused element.
                    FocusManager.SetFocusedElement(Application.Current.MainWindow, Target);
                    // Parameter is null unless ReturnCommandParameter was set on the element.
                    Value.Execute(Parameter);
                }
            }
        }

        /// <summary>
        /// Plain storage slot for the handler object; with no metadata, setting it triggers no
        /// callback.
        /// </summary>
        static readonly DependencyProperty ReturnCommandBehaviorBehaviorProperty =
            DependencyProperty.RegisterAttached("ReturnCommandBehaviorBehavior",
                                                typeof(ReturnCommandBehaviorBehavior), typeof(KeyBehaviors), null);

        static readonly DependencyProperty ReturnCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("ReturnCommandBehavior", 
                                                typeof(ICommand), typeof(KeyBehaviors), new PropertyMetadata(OnReturnCommandBehaviorChanged));

        /// <summary>
        /// Its callback only records the value on the handler and subscribes nothing, so keys do
        /// nothing until a command is also set.
        /// </summary>
        static readonly DependencyProperty ReturnCommandParameterProperty =
                DependencyProperty.RegisterAttached("ReturnCommandParameter", typeof(object), typeof(KeyBehaviors), new PropertyMetadata(OnReturnCommandParameterChanged));

        static void OnReturnCommandBehaviorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The public setters accept only FrameworkElement, so through them o is always one.
            var element = o as FrameworkElement;

            // Fetched before any branch, so the removal branch below still gets the instance that
            // was attached.
            var behavior = GetOrCreateReturnCommandBehaviorBehavior(element);
            // First command: store it, keep the handler on the element and subscribe once. A
            // null-to-null change cannot occur because WPF skips unchanged values.
            if (e.OldValue == null && e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
                element.SetValue(ReturnCommandBehaviorBehaviorProperty, behavior);
                behavior.Attach();
            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                // Clearing the slot first means the next command set creates a fresh handler; the
                // old instance, still held in behavior, then unsubscribes.
                element.SetValue(ReturnCommandBehaviorBehaviorProperty, null);
                behavior.Detach();
            }
            else if (e.OldValue != null && e.NewValue != null)
            {
                // Swapping commands only replaces Value; the existing subscription stays, so the
                // handler is never attached twice.
                behavior.Value = (ICommand)e.NewValue;
            }
        }

        static void OnReturnCommandParameterChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as FrameworkElement;

            var behavior = GetOrCreateReturnCommandBehaviorBehavior(element);
            // Example: setting the parameter to "a" before any command creates a handler with
            // Parameter "a" and stores it; setting the command later finds that handler, assigns
            // Value and attaches it, so Return runs the command with "a".
            behavior.Parameter = e.NewValue;
            // Storing the handler even when no command exists yet is what lets the parameter
            // survive until a command is set.
            element.SetValue(ReturnCommandBehaviorBehaviorProperty, behavior);
        }

        static ReturnCommandBehaviorBehavior GetOrCreateReturnCommandBehaviorBehavior(FrameworkElement target)
        {
            // The as-cast yields null when the slot is empty or was cleared by the removal branch.
            var behavior = target.GetValue(ReturnCommandBehaviorBehaviorProperty) as ReturnCommandBehaviorBehavior;
            if (behavior == null)
            {
                // A new handler is not stored here; callers decide whether to store it on the
                // element.
                behavior = new ReturnCommandBehaviorBehavior
                {
                    Target = target
                };
            }
            return behavior;
        }

        #region "Escape Key Command Behavior"

        /// <summary>
        /// Same lifecycle as the Return handler, but it reacts to Escape. Nothing in KeyBehaviors
        /// assigns Parameter, so through these properties the command receives null.
        /// </summary>
        public class EscapeCommandBehaviorBehavior
        {
            public FrameworkElement Target
            {
                get; set;
            }
            public ICommand Value
            {
                get; set;
            }
            public object Parameter
            {
                get; set;
            }

            public void Attach()
            {
                Target.KeyDown += OnKeyDown;
            }

            public void Detach()
            {
                Target.KeyDown -= OnKeyDown;
            }

            void OnKeyDown(object sender, KeyEventArgs e)
            {
                // Only Escape triggers the command, after the same focus move to the target.
                if (e.Key == Key.Escape)
                {
                    FocusManager.SetFocusedElement(Application.Current.MainWindow, Target);
                    Value.Execute(Parameter);
                }
            }
        }

        /// <summary>
        /// Holds the element's Escape handler between changes of EscapeCommandBehavior.
        /// </summary>
        static readonly DependencyProperty EscapeCommandBehaviorBehaviorProperty =
            DependencyProperty.RegisterAttached("EscapeCommandBehaviorBehavior", 
                                                typeof(EscapeCommandBehaviorBehavior), typeof(KeyBehaviors), null);

        static readonly DependencyProperty EscapeCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("EscapeCommandBehavior",
                                                typeof(ICommand), typeof(KeyBehaviors), new PropertyMetadata(OnEscapeCommandBehaviorChanged));
        //Responsible for invoking a command on the DependencyObject when an Escape event is detected
        public static ICommand GetEscapeCommandBehavior(FrameworkElement target)
        {
            return (ICommand)target.GetValue(EscapeCommandBehaviorProperty);
        }

        public static void SetEscapeCommandBehavior(FrameworkElement target, ICommand value)
        {
            target.SetValue(EscapeCommandBehaviorProperty, value);
        }

        /// <summary>
        /// Same three cases as the Return callback: attach on the first command, detach and clear
        /// on removal, swap Value on replacement.
        /// </summary>
        static void OnEscapeCommandBehaviorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as FrameworkElement;

            var behavior = GetOrCreateEscapeCommandBehaviorBehavior(element);
            if (e.OldValue == null && e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
                element.SetValue(EscapeCommandBehaviorBehaviorProperty, behavior);
                // Attach comes after the handler is stored, matching the Return path.
                behavior.Attach();
            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                element.SetValue(EscapeCommandBehaviorBehaviorProperty, null);
                behavior.Detach();
            }
            else if (e.OldValue != null && e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
            }
        }

        static EscapeCommandBehaviorBehavior GetOrCreateEscapeCommandBehaviorBehavior(FrameworkElement target)
        {
            // Returns the stored instance if one exists, so repeated changes reuse the handler
            // that is subscribed.
            var behavior = target.GetValue(EscapeCommandBehaviorBehaviorProperty) as EscapeCommandBehaviorBehavior;
            if (behavior == null)
            {
                behavior = new EscapeCommandBehaviorBehavior
                {
                    Target = target
                };
            }
            return behavior;
        }

        #endregion

        #region "Delete Key Command Behavior"

        /// <summary>
        /// Delete-key counterpart of the Escape handler, with the same storage and no parameter
        /// property in this class.
        /// </summary>
        public class DeleteCommandBehaviorBehavior
        {
            public FrameworkElement Target
            {
                get;
                set;
            }
            public ICommand Value
            {
                get;
                set;
            }
            public object Parameter
            {
                get;
                set;
            }

            public void Attach()
            {
                Target.KeyDown += OnKeyDown;
            }

            public void Detach()
            {
                Target.KeyDown -= OnKeyDown;
            }

            void OnKeyDown(object sender, KeyEventArgs e)
            {
                // Only Delete triggers the command; the element must receive the KeyDown event for
                // this to fire.
                if (e.Key == Key.Delete)
                {
                    FocusManager.SetFocusedElement(Application.Current.MainWindow, Target);
                    Value.Execute(Parameter);
                }
            }
        }

        static readonly DependencyProperty DeleteCommandBehaviorBehaviorProperty =
            DependencyProperty.RegisterAttached("DeleteCommandBehaviorBehavior",
                                                typeof(DeleteCommandBehaviorBehavior), typeof(KeyBehaviors), null);

        static readonly DependencyProperty DeleteCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("DeleteCommandBehavior",
                                                typeof(ICommand), typeof(KeyBehaviors), new PropertyMetadata(OnDeleteCommandBehaviorChanged));
        //Responsible for invoking a command on the DependencyObject when a Delete event is detected
        public static ICommand GetDeleteCommandBehavior(FrameworkElement target)
        {
            return (ICommand)target.GetValue(DeleteCommandBehaviorProperty);
        }

        public static void SetDeleteCommandBehavior(FrameworkElement target, ICommand value)
        {
            target.SetValue(DeleteCommandBehaviorProperty, value);
        }

        static void OnDeleteCommandBehaviorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as FrameworkElement;

            var behavior = GetOrCreateDeleteCommandBehaviorBehavior(element);
            // Attach on the first command, detach on removal, swap Value on replacement, as in the
            // Return and Escape callbacks.
            if (e.OldValue == null && e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
                element.SetValue(DeleteCommandBehaviorBehaviorProperty, behavior);
                behavior.Attach();
            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                element.SetValue(DeleteCommandBehaviorBehaviorProperty, null);
                behavior.Detach();
            }
            else if (e.OldValue != null && e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
            }
        }

        static DeleteCommandBehaviorBehavior GetOrCreateDeleteCommandBehaviorBehavior(FrameworkElement target)
        {
            // Reuses the stored handler so Detach unsubscribes the same instance that was
            // attached.
            var behavior = target.GetValue(DeleteCommandBehaviorBehaviorProperty) as DeleteCommandBehaviorBehavior;
            if (behavior == null)
            {
                behavior = new DeleteCommandBehaviorBehavior
                {
                    Target = target
                };
            }
            return behavior;
        }

        #endregion

        #region "Ctrl-Tab Command Behavior"

        /// <summary>
        /// Unlike the other handlers, this one listens to KeyUp and does not move focus.
        /// </summary>
        public class ControlTabCommandBehaviorBehavior
        {
            public FrameworkElement Target
            {
                get; set;
            }
            public ICommand Value
            {
                get; set;
            }
            public object Parameter
            {
                get; set;
            }

            public void Attach()
            {
                // Subscribes to KeyUp, so the command runs when the key is released, not while it
                // is held.
                Target.KeyUp += OnKeyUp;
            }

            public void Detach()
            {
                Target.KeyUp -= OnKeyUp;
            }

            void OnKeyUp(object sender, KeyEventArgs e)
            {
                // Only the key being released is checked: releasing LeftCtrl or RightCtrl runs the
                // command regardless of which other keys were pressed, and releasing Tab alone
                // does nothing.
                if ((e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl))
                {
                    // Runs with a null Parameter, since nothing in KeyBehaviors sets it for this
                    // handler.
                    Value.Execute(Parameter);
                }
            }
        }

        static readonly DependencyProperty ControlTabCommandBehaviorBehaviorProperty =
            DependencyProperty.RegisterAttached("ControlTabCommandBehaviorBehavior",
                                                typeof(ControlTabCommandBehaviorBehavior), typeof(KeyBehaviors), null);

        static readonly DependencyProperty ControlTabCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("ControlTabCommandBehavior",
                                                typeof(ICommand), typeof(KeyBehaviors), new PropertyMetadata(OnControlTabCommandBehaviorChanged));

        public static ICommand GetControlTabCommandBehavior(FrameworkElement target)
        {
            return (ICommand)target.GetValue(ControlTabCommandBehaviorProperty);
        }

        public static void SetControlTabCommandBehavior(FrameworkElement target, ICommand value)
        {
            target.SetValue(ControlTabCommandBehaviorProperty, value);
        }

        static void OnControlTabCommandBehaviorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as FrameworkElement;

            var behavior = GetOrCreateControlTabCommandBehaviorBehavior(element);
            // Same attach, detach and replace logic as the other three callbacks, applied to the
            // KeyUp handler.
            if (e.OldValue == null && e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
                element.SetValue(ControlTabCommandBehaviorBehaviorProperty, behavior);
                behavior.Attach();
            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                element.SetValue(ControlTabCommandBehaviorBehaviorProperty, null);
                behavior.Detach();
            }
            else if (e.OldValue != null && e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
            }
        }

        static ControlTabCommandBehaviorBehavior GetOrCreateControlTabCommandBehaviorBehavior(FrameworkElement target)
        {
            // Returns null when no Ctrl handler is stored, in which case a new unstored instance
            // bound to target is created below.
            var behavior = target.GetValue(ControlTabCommandBehaviorBehaviorProperty) as ControlTabCommandBehaviorBehavior;
            if (behavior == null)
            {
                behavior = new ControlTabCommandBehaviorBehavior
                {
                    Target = target
                };
            }
            return behavior;
        }

        #endregion
    }
}
