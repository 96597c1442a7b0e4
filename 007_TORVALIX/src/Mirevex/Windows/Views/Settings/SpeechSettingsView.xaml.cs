/*
 * Settings view that uses its own type as the default style key and a new SpeechSettingsViewModel
 * as data context.
 */
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class SpeechSettingsView : ApplicationView
    {
        public SpeechSettingsView()
        {
            this.DefaultStyleKey = typeof(SpeechSettingsView);
            this.DataContext = new SpeechSettingsViewModel();
        }
    }
}
