using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.GetStarted
{
    /// <summary>
    /// The start screen: library choice, sign-in, the tour and the free samples. Each
    /// construction creates a fresh view model as the data context.
    /// </summary>
    public class GetStartedView : ApplicationView
    {
        public GetStartedView()
        {
            DefaultStyleKey = typeof(GetStartedView);
            DataContext = new GetStartedViewModel();
        }
    }
}
