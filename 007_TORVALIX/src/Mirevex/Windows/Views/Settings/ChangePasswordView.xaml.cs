/*
 * Settings view that uses its own type as the default style key and a new ChangePasswordViewModel
 * as data context.
 */
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    public class ChangePasswordView : ApplicationView
    {
        public ChangePasswordView()
        {
            this.DefaultStyleKey = typeof(ChangePasswordView);
            this.DataContext = new ChangePasswordViewModel();
        }
    }
}
