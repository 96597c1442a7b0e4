namespace TORVALIX.Store.Data
{
    /// <summary>
    /// A store category as the store pages show it: its id (a number as text) and its title.
    /// </summary>
    public class Category
    {
        public Category()
        {
        }

        public Category(string id, string title)
        {
            Id = id;
            Title = title;
        }

        /// <summary>
        /// The category id, compared with Book.QueryingCategoryId.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The title shown for the category.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The publisher key that the BooksEx url of the category is built from.
        /// </summary>
        public string PublisherKey { get; set; }
    }
}
