using System;

namespace TORVALIX.Data
{
    /// <summary>
    /// A store product.
    /// </summary>
    [Serializable()]
    public class StoreBook: Book
    {
        /// <summary>
        /// Initializes a new instance of the StoreBook class.
        /// </summary>
        public StoreBook()
        {
            // Every new StoreBook starts with this product source. Set ProductSource afterwards to
            // mark another.
            ProductSource = ProductSource.DralaLix;
        }

        /// <summary>
        /// Gets or sets the product source.
        /// </summary>
        public ProductSource ProductSource { get; set; }
    }
}
