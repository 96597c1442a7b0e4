/*
 * Side-bar table-of-contents panel; it creates its own view model and uses a style keyed to its
 * own type.
 */
using System.Windows.Controls;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class TableOfContentsPanelView : ApplicationView
    {
        public TableOfContentsPanelView()
        {
            DefaultStyleKey = typeof(TableOfContentsPanelView);
            DataContext = new TableOfContentsPanelViewModel();
        }
    }
}
