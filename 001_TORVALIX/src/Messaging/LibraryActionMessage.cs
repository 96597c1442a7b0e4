using TORVALIX.Data;

namespace TORVALIX.Messaging
{
    /// <summary>
    /// Event-aggregator message that asks the library model to act on a book.
    /// </summary>
    public class LibraryActionMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryActionMessage"/> class.
        /// </summary>
        public LibraryActionMessage(LibraryActions action, LibraryBook book)
        {
            Action = action;
            Book = book;
        }

        /// <summary>Gets the action.</summary>
        public LibraryActions Action { get; private set; }

        /// <summary>Gets the book.</summary>
        public LibraryBook Book { get; private set; }
    }
}
