namespace TORVALIX.Windows.Views.Store
{
    /// <summary>
    /// Base of the store view: the store's tabbed page in the application shell.
    /// </summary>
    public class StoreView : ApplicationView
    {
    }
}
