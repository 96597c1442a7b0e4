/*
 * Adds an attached "JumpToBook" property for a ListBox: assigning a LibraryBookViewModel scrolls
 * the list so that book's item comes into view. The change callback fetches or creates a
 * per-element JumpToBookBehavior kept in a private attached property, sets its Value and stores it
 * back. Setting the property to null leaves the stored behavior and its last book untouched.
 */
using System.Windows;
using System.Windows.Controls;
using TORVALIX.Mirevex.Windows.Views.Library;

namespace TORVALIX.Mirevex.Themes.Arcadia.Behaviors
{
    public class ListBoxBehaviors
    {
        public class JumpToBookBehavior
        {
            public FrameworkElement Target { get; set; }
            private LibraryBookViewModel _value;

            /// <summary>
            /// A null value is ignored, so _value always holds the last non-null book. Scrolling
            /// happens only when Target is a ListBox; on any other element the book is stored and
            /// nothing else happens.
            /// </summary>
            public LibraryBookViewModel Value
            {
                get { return _value; }

                set
                {
                    if (value != null)
                    {
                        _value = value;

                        var listBox = Target as ListBox;
                        if (listBox != null)
                        {
                            // ScrollIntoView is given the view model itself, so the list finds the
                            // item container by that data object.
                            listBox.ScrollIntoView(_value);
                        }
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

        private static readonly DependencyProperty JumpToBookBehaviorProperty =
            DependencyProperty.RegisterAttached("JumpToBookBehavior", typeof(JumpToBookBehavior), typeof(ListBoxBehaviors), new PropertyMetadata(null));

        private static readonly DependencyProperty JumpToBookProperty =
            DependencyProperty.RegisterAttached("JumpToBook", typeof(LibraryBookViewModel), typeof(ListBoxBehaviors), new PropertyMetadata(OnJumpToBookChanged));

        public static LibraryBookViewModel GetJumpToBook(FrameworkElement target)
        {
            return (LibraryBookViewModel)target.GetValue(JumpToBookProperty);
        }

        public static void SetJumpToBook(FrameworkElement target, LibraryBookViewModel value)
        {
            target.SetValue(JumpToBookProperty, value);
        }

        private static void OnJumpToBookChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = o as FrameworkElement;
            var behavior = GetOrCreateBehavior(frameworkElement);

            // There is no branch for null, so clearing the property neither detaches nor removes
            // the stored behavior.
            if (e.NewValue != null)
            {
                behavior.Attach();
                behavior.Value = (LibraryBookViewModel)e.NewValue;
                frameworkElement.SetValue(JumpToBookBehaviorProperty, behavior);
            }
        }

        /// <summary>
        /// Returns the stored behavior, or a new one bound to target; the caller stores new ones.
        /// </summary>
        private static JumpToBookBehavior GetOrCreateBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(JumpToBookBehaviorProperty) as JumpToBookBehavior;

            if (behavior == null)
            {
                behavior = new JumpToBookBehavior();
                behavior.Target = target;
            }

            return behavior;
        }
    }
}
