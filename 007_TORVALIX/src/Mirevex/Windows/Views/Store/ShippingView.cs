/*
 * Shipping view styled by its own type, bound to a new ShippingViewModel.
 */
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
	public class ShippingView : ApplicationView
	{
		public ShippingView()
		{
			DefaultStyleKey = typeof(ShippingView);

			DataContext = new ShippingViewModel();
		}
	}
}
