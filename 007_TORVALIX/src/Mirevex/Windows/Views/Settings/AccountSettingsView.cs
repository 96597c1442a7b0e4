/*
 * A view that uses its own type as its default style key and gets a new AccountSettingsViewModel
 * as its data context.
 */
namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    using TORVALIX.Windows.Views;

    public class AccountSettingsView : ApplicationView
    {
        public AccountSettingsView()
        {
            DefaultStyleKey = typeof(AccountSettingsView);

            DataContext = new AccountSettingsViewModel();
        }
    }
}
