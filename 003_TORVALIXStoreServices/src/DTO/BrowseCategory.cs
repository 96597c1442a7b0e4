using System.Xml.Serialization;

namespace TORVALIX.Store.Services.DTO
{
    /// <summary>
    /// A &lt;Category&gt; of the browse service's &lt;ArrayOfCategory&gt; reply.
    /// </summary>
    [XmlType("Category")]
    public class BrowseCategory
    {
        /// <summary>
        /// The category id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The category title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The publisher key that the category's BooksEx url is built from.
        /// </summary>
        public string PublisherKey { get; set; }
    }
}
