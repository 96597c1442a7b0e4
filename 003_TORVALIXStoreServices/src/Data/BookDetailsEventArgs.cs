using System;
using TORVALIX.Data;

namespace TORVALIX.Store.Data
{
    /// <summary>
    /// Handles the arrival of a book's details.
    /// </summary>
    public delegate void BookDetailsRetrievedHandler(object sender, BookDetailsEventArgs e);

    /// <summary>
    /// Carries the book whose details were loaded.
    /// </summary>
    public class BookDetailsEventArgs : EventArgs
    {
        public BookDetailsEventArgs(Book book)
        {
            Book = book;
        }

        /// <summary>
        /// The book with its details.
        /// </summary>
        public Book Book { get; set; }
    }
}
