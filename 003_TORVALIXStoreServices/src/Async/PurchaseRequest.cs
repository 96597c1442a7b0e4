using TORVALIX.Data;

namespace TORVALIX.Store.Services.Async
{
    /// <summary>
    /// The gateway's answer to a purchase or a preview of a book.
    /// </summary>
    public class PurchaseRequest
    {
        public PurchaseRequest(BtsBuyNowResponse response, Book book)
        {
            Response = response;
            Book = book;
        }

        /// <summary>
        /// The parsed buy-now reply (already purchased, card errors ...).
        /// </summary>
        public BtsBuyNowResponse Response { get; private set; }

        /// <summary>
        /// The book bought or previewed.
        /// </summary>
        public Book Book { get; private set; }
    }
}
