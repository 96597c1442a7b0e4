namespace TORVALIX.Windows.Views.Settings
{
    /// <summary>
    /// Base of the settings dialog: an application view whose view model hosts the settings
    /// tabs and whose Load parameters name the tab to show.
    /// </summary>
    public class SettingsView : ApplicationView
    {
    }
}
