namespace TORVALIX.Windows.Views.Application
{
    /// <summary>
    /// The main window's content: the header and the top-level view the main navigation shows.
    /// Its look comes from the theme.
    /// </summary>
    public class MainView : ApplicationView
    {
        /// <summary>
        /// The main view stays for the life of the window.
        /// </summary>
        public override ApplicationViewLifetime Lifetime
        {
            get { return ApplicationViewLifetime.Retained; }
        }
    }
}
