namespace TORVALIX.Windows.Views.Store
{
    /// <summary>
    /// Base of the store view model: the store page and its search.
    /// </summary>
    public abstract class StoreViewModel : ApplicationViewModel
    {
        /// <summary>
        /// Runs the search that the search box holds.
        /// </summary>
        public abstract void InvokeSearch();
    }
}
