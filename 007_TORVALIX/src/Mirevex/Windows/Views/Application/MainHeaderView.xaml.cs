/*
 * Header control that sets its own default style key and creates a new MainHeaderViewModel as its
 * data context when constructed.
 */
using TORVALIX.Windows.Views.Application;

namespace TORVALIX.Mirevex.Windows.Views.Application
{
    public class MainHeaderView : TORVALIX.Windows.Views.Application.MainHeaderView
    {
        public MainHeaderView()
        {
            DefaultStyleKey = typeof(MainHeaderView);
            this.DataContext = new MainHeaderViewModel();
        }
    }
}
