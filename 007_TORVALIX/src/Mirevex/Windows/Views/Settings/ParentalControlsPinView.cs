/*
 * A view that uses its own type as its default style key and gets a new
 * ParentalControlsPinViewModel as its data context.
 */
namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    using TORVALIX.Windows.Views;

    public class ParentalControlsPinView : ApplicationView
    {
        public ParentalControlsPinView()
        {
            DefaultStyleKey = typeof(ParentalControlsPinView);

            DataContext = new ParentalControlsPinViewModel();
        }
    }
}
