using TORVALIX.Data;

namespace TORVALIX.Store.Services.Async
{
    /// <summary>
    /// The gateway's answer to a purchase check of a book.
    /// </summary>
    public class ValidationRequest
    {
        public ValidationRequest(BtsResponse response, Book book)
        {
            Response = response;
            Book = book;
        }

        /// <summary>
        /// The parsed gateway reply.
        /// </summary>
        public BtsResponse Response { get; private set; }

        /// <summary>
        /// The book that was checked.
        /// </summary>
        public Book Book { get; private set; }
    }
}
