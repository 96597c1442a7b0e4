/*
 * Settings view that uses its own type as the default style key and a new GeneralSettingsViewModel
 * as data context.
 */
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class GeneralSettingsView : ApplicationView
    {
        public GeneralSettingsView()
        {
            this.DefaultStyleKey = typeof(GeneralSettingsView);
            this.DataContext = new GeneralSettingsViewModel();
        }
    }
}
