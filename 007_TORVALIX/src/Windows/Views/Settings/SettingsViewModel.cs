namespace TORVALIX.Windows.Views.Settings
{
    /// <summary>
    /// Base of the settings dialog's view model, which builds one tab per settings page.
    /// </summary>
    public class SettingsViewModel : ApplicationViewModel
    {
    }
}
