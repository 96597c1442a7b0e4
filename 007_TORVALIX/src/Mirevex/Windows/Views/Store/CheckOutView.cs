/*
 * Checkout view styled by its own type, bound to a new CheckOutViewModel.
 */
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
	public class CheckOutView : ApplicationView
	{
		public CheckOutView()
		{
			DefaultStyleKey = typeof(CheckOutView);

			DataContext = new CheckOutViewModel();
		}
	}
}
