/*
 * Pairs each store search option with a localized display name. It keeps one shared list of all
 * three options in a fixed order: e-books, free books, physical books.
 */
using System.Collections.Generic;
using TORVALIX.Globalization;


namespace TORVALIX.Mirevex.Windows.Views.Store
{
    // StoreSearchOptions is declared once, in SearchView.xaml.cs (its order indexes the search box).

    public class StoreSearchOption
    {
        public StoreSearchOptions SearchOption { get; set; }

        private string _resourceKey = string.Empty;
        private string _localizedName = string.Empty;

        private static List<StoreSearchOption> _searchOptions = null;
        /// <summary>
        /// Built on first access and reused afterwards, so its names stay in whatever language was
        /// active at that moment.
        /// </summary>
        public static List<StoreSearchOption> SearchOptions
        {
            get
            {
                if (_searchOptions == null)
                {
                    _searchOptions = new List<StoreSearchOption>();
                    _searchOptions.Add(new StoreSearchOption(StoreSearchOptions.EBooks, "app_ebooks"));
                    _searchOptions.Add(new StoreSearchOption(StoreSearchOptions.FreeBooks, "app_free_books"));
                    _searchOptions.Add(new StoreSearchOption(StoreSearchOptions.PhysicalBooks, "app_physical_books"));
                }

                return _searchOptions;
            }
        }

        public StoreSearchOption(StoreSearchOptions option, string resourceKey)
        {
            SearchOption = option;
            _resourceKey = resourceKey;

            // The name is looked up only once, here, and ToString returns it so list controls can
            // show it.
            _localizedName = LocalStringExtension.Lookup(_resourceKey);
        }

        public override string ToString()
        {
            return _localizedName;
        }
    }
}
