/*
 * Settings view styled by its own type, with a new KeyCommandsViewModel as data context.
 */
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class KeyCommandsView : ApplicationView
    {
        public KeyCommandsView()
        {
            this.DefaultStyleKey = typeof(KeyCommandsView);
            this.DataContext = new KeyCommandsViewModel();
        }
    }
}
