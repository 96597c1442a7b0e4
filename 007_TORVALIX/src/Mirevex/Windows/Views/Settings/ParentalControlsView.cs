/*
 * A view that uses its own type as its default style key and gets a new ParentalControlsViewModel
 * as its data context.
 */
namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    using TORVALIX.Windows.Views;

    public class ParentalControlsView : ApplicationView
    {
        public ParentalControlsView()
        {
            DefaultStyleKey = typeof(ParentalControlsView);

            DataContext = new ParentalControlsViewModel();
        }
    }
}
