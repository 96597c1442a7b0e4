/*
 * Runs a command each time a FrameworkElement raises Loaded, passing the element itself as the
 * command parameter. The change callback keeps one helper per element in a private attached
 * property. It stores the helper before Attach and clears it before Detach, so the handler removed
 * on clear is the one that was added. Replacing one non-null command with another only swaps the
 * stored command.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace TORVALIX.Behaviors
{
    public class FrameworkElementBehaviors
    {
        #region LoadedCommandBehavior

        private static readonly DependencyProperty LoadedCommandBehaviorBehaviorProperty =
            DependencyProperty.RegisterAttached("LoadedCommandBehaviorBehavior",
             typeof(LoadedCommandBehaviorBehavior),
             typeof(FrameworkElementBehaviors),
             new PropertyMetadata(null));

        private static readonly DependencyProperty LoadedCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("LoadedCommandBehavior",
            typeof(ICommand), typeof(FrameworkElementBehaviors),
            new PropertyMetadata(new PropertyChangedCallback(OnLoadedCommandBehaviorChanged)));

        public static ICommand GetLoadedCommandBehavior(FrameworkElement target)
        {
            return (ICommand)target.GetValue(LoadedCommandBehaviorProperty);
        }

        public static void SetLoadedCommandBehavior(FrameworkElement target, ICommand value)
        {
            target.SetValue(LoadedCommandBehaviorProperty, value);
        }

        /// <summary>
        /// Setting a command where there was none attaches, and clearing to null detaches. Any
        /// other change swaps Value on the existing helper, so repeated changes do not add further
        /// Loaded subscriptions.
        /// </summary>
        private static void OnLoadedCommandBehaviorChanged(
            DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement target = o as FrameworkElement;

            LoadedCommandBehaviorBehavior behavior = GetOrCreateLoadedCommandBehaviorBehavior(target);

            if (e.OldValue == null && e.NewValue != null)
            {
                //New LoadedCommandBehavior behavior
                behavior.Value = (ICommand)e.NewValue;
                target.SetValue(LoadedCommandBehaviorBehaviorProperty, behavior);
                behavior.Attach();
            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                //Old LoadedCommandBehavior behavior
                target.SetValue(LoadedCommandBehaviorBehaviorProperty, null);
                behavior.Detach();
            }
            else if (e.OldValue != null && e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
            }
        }

        /// <summary>
        /// Reuses the helper stored on the element, if any, so Detach acts on the instance whose
        /// handler was subscribed.
        /// </summary>
        private static LoadedCommandBehaviorBehavior GetOrCreateLoadedCommandBehaviorBehavior(
            FrameworkElement target)
        {
            LoadedCommandBehaviorBehavior behavior =
              target.GetValue(LoadedCommandBehaviorBehaviorProperty) as LoadedCommandBehaviorBehavior;

            if (behavior == null)
            {
                behavior = new LoadedCommandBehaviorBehavior();
                behavior.Target = target;
            }
            return behavior;
        }

        public class LoadedCommandBehaviorBehavior
        {
            public FrameworkElement Target { get; set; }
            public ICommand Value { get; set; }

            public void Attach()
            {
                Target.Loaded += OnLoaded;
            }

            public void Detach()
            {
                Target.Loaded -= OnLoaded;
            }

            /// <summary>
            /// WPF can raise Loaded more than once for the same element, for example when it is
            /// removed from and re-added to the visual tree, so the command may run repeatedly for
            /// one element.
            /// </summary>
            private void OnLoaded(Object sender, RoutedEventArgs e)
            {
                Value.Execute(Target);
            }
        }

        #endregion
    }
}
