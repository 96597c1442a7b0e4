using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// A ListBox that hands keyboard focus on to its selected (or first) item, so that arrow keys
    /// and screen readers start on an item rather than on the list itself.
    /// </summary>
    public class AccessibleListBox : ListBox
    {
        /// <summary>
        /// Moves focus from the list to the selected item, or the first item when none is selected.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus != this || Items.Count == 0)
            {
                return;
            }

            var index = SelectedIndex >= 0 ? SelectedIndex : 0;
            var container = ItemContainerGenerator.ContainerFromIndex(index) as UIElement;
            if (container != null)
            {
                container.Focus();
            }
        }
    }
}
