/*
 * Runs a command whenever a ComboBox's selection changes, passing it the newly selected item.
 * Setting the public attached ICommand property fires a change callback. That callback fetches or
 * creates one helper object per element, kept in a second private attached property. The helper
 * then subscribes to or unsubscribes from SelectionChanged. Because the helper stays on the
 * element, clearing the command later detaches the same handler instance that was attached.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace TORVALIX.Behaviors
{
    public class ComboBoxBehaviors
    {
        public static ICommand GetSelectedItemChanged(FrameworkElement target)
        {
            return (ICommand)target.GetValue(SelectedItemChangedProperty);
        }

        public static void SetSelectedItemChanged(FrameworkElement target, ICommand value)
        {
            target.SetValue(SelectedItemChangedProperty, value);
        }

        /// <summary>
        /// Per-element helper holding the element and its current command; only the change callback
        /// creates it and calls Attach or Detach.
        /// </summary>
        public class SelectedItemChangedBehavior
        {
            public FrameworkElement Target { get; set; }
            public ICommand Value { get; set; }

            /// <summary>
            /// Subscribes only when the element is a ComboBox; on any other element the command is
            /// stored but never raised.
            /// </summary>
            public void Attach()
            {
                if (Target is ComboBox)
                {
                    (Target as ComboBox).SelectionChanged += OnSelectionChanged;
                }
            }

            public void Detach()
            {
                if (Target is ComboBox)
                {
                    (Target as ComboBox).SelectionChanged -= OnSelectionChanged;
                }
            }

            /// <summary>
            /// Both CanExecute and Execute receive the current SelectedItem, which is null once the
            /// selection is cleared; when CanExecute returns false the change is skipped silently.
            /// </summary>
            private void OnSelectionChanged(Object sender, SelectionChangedEventArgs e)
            {
                if (Value != null && Value.CanExecute((Target as ComboBox).SelectedItem))
                {
                    Value.Execute((Target as ComboBox).SelectedItem);
                }
            }
        }

        private static readonly DependencyProperty SelectedItemChangedBehaviorProperty =
            DependencyProperty.RegisterAttached("SelectedItemChangedBehavior",
             typeof(SelectedItemChangedBehavior),
             typeof(ComboBoxBehaviors), new PropertyMetadata(null));

        private static readonly DependencyProperty SelectedItemChangedProperty =
            DependencyProperty.RegisterAttached("SelectedItemChanged",
            typeof(ICommand), typeof(ComboBoxBehaviors),
            new PropertyMetadata(new PropertyChangedCallback(OnSelectedItemChangedChanged)));

        private static void OnSelectedItemChangedChanged(
            DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement target = o as FrameworkElement;

            SelectedItemChangedBehavior behavior = GetOrCreateBehavior(target);

            // Only changes to and from null attach or detach. A change from one command to another
            // only replaces the stored command.
            if (e.OldValue == null && e.NewValue != null)
            {
                //New SelectedItemChanged behavior
                behavior.Attach();
                behavior.Value = (ICommand)e.NewValue;
                target.SetValue(SelectedItemChangedBehaviorProperty, behavior);

            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                //Old SelectedItemChanged behavior
                behavior.Detach();
                target.SetValue(SelectedItemChangedBehaviorProperty, null);
            }
            else if (e.OldValue != null && e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;
            }
        }

        /// <summary>
        /// Returns the helper already stored on the element, or a new, unattached one bound to it;
        /// the caller decides whether to store it.
        /// </summary>
        private static SelectedItemChangedBehavior GetOrCreateBehavior(
            FrameworkElement target)
        {
            SelectedItemChangedBehavior behavior =
              target.GetValue(SelectedItemChangedBehaviorProperty) as SelectedItemChangedBehavior;

            if (behavior == null)
            {
                behavior = new SelectedItemChangedBehavior();
                behavior.Target = target;
            }
            return behavior;
        }
    }
}
