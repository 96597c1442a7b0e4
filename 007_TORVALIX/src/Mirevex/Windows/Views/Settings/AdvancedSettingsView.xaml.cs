/*
 * Settings view that uses its own type as the default style key and a new
 * AdvancedSettingsViewModel as data context.
 */
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class AdvancedSettingsView : ApplicationView
    {
        public AdvancedSettingsView()
        {
            this.DefaultStyleKey = typeof(AdvancedSettingsView);
            this.DataContext = new AdvancedSettingsViewModel();
        }
    }
}
