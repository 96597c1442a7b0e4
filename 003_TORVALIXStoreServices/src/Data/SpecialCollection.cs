using System.Collections.Generic;
using TORVALIX.Data;

namespace TORVALIX.Store.Data
{
    /// <summary>
    /// A special collection: a catalog with its books.
    /// </summary>
    public class SpecialCollection
    {
        /// <summary>
        /// The catalog of the collection.
        /// </summary>
        public Catalog Catalog { get; set; }

        /// <summary>
        /// The books of the collection.
        /// </summary>
        public IEnumerable<Book> Collection { get; set; }
    }
}
