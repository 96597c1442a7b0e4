/*
 * Shows the staff picks page and creates its own StaffPicksViewModel directly as the DataContext.
 */
using System.Windows;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class StaffPicksView : ApplicationView
    {
        public StaffPicksView()
        {
            DefaultStyleKey = typeof(StaffPicksView);

            this.DataContext = new StaffPicksViewModel();
        }
    }
}
