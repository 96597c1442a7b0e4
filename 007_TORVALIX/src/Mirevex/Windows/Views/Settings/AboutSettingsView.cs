/*
 * A view that uses its own type as its default style key and gets a new AboutSettingsViewModel as
 * its data context.
 */
namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    using TORVALIX.Windows.Views;

    public class AboutSettingsView : ApplicationView
    {
        public AboutSettingsView()
        {
            DefaultStyleKey = typeof(AboutSettingsView);

            DataContext = new AboutSettingsViewModel();
        }
    }
}
