/*
 * Hosts the highlights panel, using its own default style and a new HighlightsPanelViewModel as
 * DataContext.
 */
namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class HighlightsPanelView : ApplicationView
    {
        public HighlightsPanelView()
        {
            this.DefaultStyleKey = typeof(HighlightsPanelView);
            this.DataContext = new HighlightsPanelViewModel();
        }
    }
}
