/*
 * Settings view that uses its own type as the default style key and a new HelpSettingsViewModel as
 * data context.
 */
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class HelpSettingsView : ApplicationView
    {
        public HelpSettingsView()
        {
            this.DefaultStyleKey = typeof(HelpSettingsView);
            this.DataContext = new HelpSettingsViewModel();
        }
    }
}
