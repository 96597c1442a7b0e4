namespace TORVALIX.Navigation
{
    /// <summary>
    /// A navigation item for the view type <typeparamref name="T"/>.
    /// </summary>
    public class NavigationItem<T> : NavigationItem
    {
        /// <summary>
        /// An item without parameters.
        /// </summary>
        public NavigationItem()
        {
            Type = typeof(T);
        }

        /// <summary>
        /// An item whose view's Load receives <paramref name="parameters"/>. A string first
        /// parameter is also the item's Title (the tab name the settings and store views show
        /// and select by).
        /// </summary>
        public NavigationItem(params object[] parameters)
            : this()
        {
            Parameters = parameters;
            if (parameters != null && parameters.Length > 0)
            {
                Title = parameters[0] as string;
            }
        }
    }
}
