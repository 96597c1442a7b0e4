/*
 * Shows the newsstand page and builds its own NewsstandViewModel directly instead of through MEF
 * imports.
 */
using System.Windows;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class NewsstandView : ApplicationView
    {
        public NewsstandView()
        {
            DefaultStyleKey = typeof(NewsstandView);

            this.DataContext = new NewsstandViewModel();
        }
    }
}
