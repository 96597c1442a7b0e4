/*
 * Lets XAML turn on key-command routing for an element through two attached properties:
 * UseKeyCommands marks the element itself, and UseKeyCommandsParent names the element whose type
 * picks the handler. One UseKeyCommandsBehavior per element is kept in a private attached
 * property, so both change callbacks act on the same object, and it attaches only once both values
 * are known, whichever is set first. On attach it obtains the KeyCommandManager through MEF,
 * creates the handler type listed for the parent's type, and subscribes to that type's entry in
 * the manager's handler cache.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using TORVALIX.MEF;

namespace TORVALIX.Windows.Behaviors
{
    public class FrameworkElementBehaviors
    {
        /// <summary>
        /// Private storage for the per-element behavior; it is written only after a behavior has
        /// been configured, and set to null on detach.
        /// </summary>
        private static readonly DependencyProperty UseKeyCommandsBehaviorProperty =
            DependencyProperty.RegisterAttached("UseKeyCommandsBehavior", typeof (UseKeyCommandsBehavior),
                                                typeof (FrameworkElementBehaviors), new PropertyMetadata(null));

        public static readonly DependencyProperty UseKeyCommandsProperty =
            DependencyProperty.RegisterAttached("UseKeyCommands", typeof (bool), typeof (FrameworkElementBehaviors),
                                                new PropertyMetadata(false, OnUseKeyCommandsChanged));

        public static readonly DependencyProperty UseKeyCommandsParentProperty =
            DependencyProperty.RegisterAttached("UseKeyCommandsParent", typeof (FrameworkElement),
                                                typeof (FrameworkElementBehaviors),
                                                new PropertyMetadata(null, OnUseKeyCommandsParentChanged));


        public static bool GetUseKeyCommands(DependencyObject target)
        {
            return (bool)target.GetValue(UseKeyCommandsProperty);
        }

        public static void SetUseKeyCommands(DependencyObject target, bool value)
        {
            target.SetValue(UseKeyCommandsProperty, value);
        }

        /// <summary>
        /// True stores the element as Value and attaches only if a parent was set earlier; false
        /// detaches and drops the stored behavior.
        /// </summary>
        private static void OnUseKeyCommandsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as FrameworkElement;
            if (element == null)
                return;

            var behavior = GetOrCreateBehavior(element);

            if ((bool) e.NewValue)
            {
                behavior.Value = o as FrameworkElement;
                if (behavior.Parent != null)
                    behavior.Attach();

                element.SetValue(UseKeyCommandsBehaviorProperty, behavior);
            }
            else
            {
                behavior.Detach();
                element.SetValue(UseKeyCommandsBehaviorProperty, null);
            }
        }


        #region UseKeyCommandsParent
        public static UserControl GetUseKeyCommandsParent(DependencyObject target)
        {
            return (UserControl)target.GetValue(UseKeyCommandsParentProperty);
        }

        public static void SetUseKeyCommandsParent(DependencyObject target, FrameworkElement value)
        {
            target.SetValue(UseKeyCommandsParentProperty, value);
        }

        /// <summary>
        /// Mirrors OnUseKeyCommandsChanged with the roles swapped; clearing the parent only
        /// detaches when the behavior had a parent to unsubscribe from.
        /// </summary>
        private static void OnUseKeyCommandsParentChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as FrameworkElement;
            if (element == null)
                return;

            var behavior = GetOrCreateBehavior(element);

            if (e.NewValue != null)
            {
                behavior.Parent = e.NewValue as FrameworkElement;
                if (behavior.Value != null)
                    behavior.Attach();

                element.SetValue(UseKeyCommandsBehaviorProperty, behavior);
            }
            else
            {
                if (behavior.Parent != null)
                {
                    behavior.Detach();
                    element.SetValue(UseKeyCommandsBehaviorProperty, null);
                }
            }
        }
        #endregion

        /// <summary>
        /// A newly created behavior is not stored here; the caller's SetValue stores it, so two
        /// lookups before that would return two different objects.
        /// </summary>
        private static UseKeyCommandsBehavior GetOrCreateBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(UseKeyCommandsBehaviorProperty) as UseKeyCommandsBehavior;
            if (behavior == null)
                behavior = new UseKeyCommandsBehavior {Target = target};
            return behavior;
        }

        /// <summary>
        /// Links one target element to the key handler chosen by its parent's runtime type, and
        /// forwards routed key events to that handler.
        /// </summary>
        public class UseKeyCommandsBehavior
        {
            /// <summary>
            /// Created anew on each successful Attach and used by RouteWhileLoaded.
            /// </summary>
            private IKeyCommandHandler _commandHandler;

            public FrameworkElement Target { get; set; }

            public FrameworkElement Value { get; set; }

            public FrameworkElement Parent { get; set; }

            /// <summary>
            /// Filled by CompositionInitializer.SatisfyImports in Attach, so it is unset before the
            /// first Attach.
            /// </summary>
            [Import]
            public KeyCommandManager CommandMananger { get; set; }
            
            public void Attach()
            {
                // Imports must be satisfied before CommandMananger is read on the next line.
                CompositionInitializer.SatisfyImports(this);

                // Lookups use the parent's exact runtime type, so a subclass of a registered view
                // has no entry and nothing is attached.
                if (Parent == null || !CommandMananger.CommandHandlerCache.ContainsKey(Parent.GetType()))
                    return;

                // The handler type comes from AvailableKeyHandlers under the same key; an instance
                // that is not an IKeyCommandHandler becomes null and ends the attach.
                _commandHandler = Activator.CreateInstance(CommandMananger.AvailableKeyHandlers[Parent.GetType()]) as IKeyCommandHandler;
                if (_commandHandler == null)
                    return;

                _commandHandler.Register(Target);
                // Combines RouteWhileLoaded into the delegate stored under the parent type and
                // writes it back, so several targets can share one entry.
                CommandMananger.CommandHandlerCache[Parent.GetType()] += RouteWhileLoaded;
            }

            public void Detach()
            {
                CommandMananger.CommandHandlerCache[Parent.GetType()] -= RouteWhileLoaded;
            }

            /// <summary>
            /// A view that was left keeps its entry in the cache; only an element that is still
            /// loaded passes the key on, so a key acts once, on the view shown.
            /// </summary>
            private void RouteWhileLoaded(object sender, EventArgs args)
            {
                if (Target.IsLoaded)
                {
                    _commandHandler.CommandRouter(sender, args);
                }
            }
        }
    }
}
