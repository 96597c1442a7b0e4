namespace TORVALIX.Windows.Views.Application
{
    /// <summary>
    /// Base of the header's view model.
    /// </summary>
    public class MainHeaderViewModel : ApplicationViewModel
    {
    }
}
