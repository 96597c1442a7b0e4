using TORVALIX.Data;

namespace TORVALIX.Store.Data
{
    /// <summary>
    /// A store catalog (a special collection or a featured category) and the page of it that is shown.
    /// </summary>
    public class Catalog
    {
        /// <summary>
        /// The catalog id, such as "WHATSNEW".
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The title shown for the catalog.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The description of the catalog.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// The url of the catalog's image.
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// The page of books last loaded.
        /// </summary>
        public int CurrentPage { get; set; }

        /// <summary>
        /// The book the catalog features.
        /// </summary>
        public Book FeaturedBook { get; set; }
    }
}
