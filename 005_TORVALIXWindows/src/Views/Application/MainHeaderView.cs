namespace TORVALIX.Windows.Views.Application
{
    /// <summary>
    /// The header above the top-level views: navigation buttons, title and window buttons. Its
    /// look comes from the theme.
    /// </summary>
    public class MainHeaderView : ApplicationView
    {
        /// <summary>
        /// The header stays for the life of the window.
        /// </summary>
        public override ApplicationViewLifetime Lifetime
        {
            get { return ApplicationViewLifetime.Retained; }
        }
    }
}
