/*
 * Adds an attached "Highlight" boolean that, when set to true on an element inside a ListBoxItem,
 * scrolls the enclosing ListBox so that item comes into view. The change callback first looks for
 * a HighlightBehavior kept in a second, private attached property, or creates one tied to the
 * element. It then sets the behavior's Value and stores the behavior back, so later changes on the
 * same element reuse it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TORVALIX.Mirevex.Themes.Arcadia.Behaviors
{
    public class DownloadBehavior
    {
        /// <summary>
        /// Holds the element it serves. Target is set before Value in GetOrCreateBehavior, and
        /// Value needs Target to find the ListBoxItem and the ListBox.
        /// </summary>
        public class HighlightBehavior
        {
            public FrameworkElement Target { get; set; }

            private bool _value;
            public bool Value
            {
                get { return _value; }
                set
                {
                    _value = value;

                    // Only true triggers a scroll; false is just recorded. TreeHelper walks up
                    // from Target to the nearest ListBoxItem and the nearest ListBox, and the list
                    // is asked to bring that item container into view.
                    if (value)
                    {
                        var item = TreeHelper.FindParent<ListBoxItem>(Target);
                        var list = TreeHelper.FindParent<ListBox>(Target);
                        list.ScrollIntoView(item);
                    }
                }
            }

            public void Attach()
            {
            }

            public void Detach()
            {
            }
        }


        private static readonly DependencyProperty HighlightBehaviorProperty =
            DependencyProperty.RegisterAttached("HighlightBehavior", typeof(HighlightBehavior), typeof(DownloadBehavior), new PropertyMetadata(null));

        private static readonly DependencyProperty HighlightProperty =
            DependencyProperty.RegisterAttached("Highlight", typeof(bool), typeof(DownloadBehavior), new PropertyMetadata(OnHighlightChanged));

        public static bool GetHighlight(FrameworkElement target)
        {
            return (bool)target.GetValue(HighlightProperty);
        }

        public static void SetHighlight(FrameworkElement target, bool value)
        {
            target.SetValue(HighlightProperty, value);
        }

        private static void OnHighlightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = o as FrameworkElement;
            var behavior = GetOrCreateBehavior(frameworkElement);

            if (e.NewValue != null)
            {
                behavior.Attach();
                // Value is assigned before the behavior is stored, so the scroll happens inside
                // this change callback.
                behavior.Value = (bool)e.NewValue;
                frameworkElement.SetValue(HighlightBehaviorProperty, behavior);
            }
            else
            {
                behavior.Detach();
                frameworkElement.SetValue(HighlightBehaviorProperty, null);
            }
        }

        /// <summary>
        /// Returns the behavior already stored on the element, or a new one with Target set. A new
        /// one is not stored here; the caller stores it.
        /// </summary>
        private static HighlightBehavior GetOrCreateBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(HighlightBehaviorProperty) as HighlightBehavior;

            if (behavior == null)
            {
                behavior = new HighlightBehavior();
                behavior.Target = target;
            }

            return behavior;
        }
    }
}
