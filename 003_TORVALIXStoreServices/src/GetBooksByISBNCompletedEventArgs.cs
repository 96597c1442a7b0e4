/*
 * Event data for a lookup of books by ISBN: the books that were retrieved, the requests that
 * failed, and paging totals, next to the standard error, cancellation and user-state values. Books
 * and FailedRequests are separate lists, so a single result can hold entries in both, and callers
 * should read each of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TORVALIX.Data;
using TORVALIX.Store;

namespace TORVALIX.Store.Services
{
    public class GetBooksByISBNCompletedEventArgs : AsyncCompletedEventArgs
    {
        public GetBooksByISBNCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        public GetBooksByISBNCompletedEventArgs(List<Book> books, Exception error, 
            bool cancelled, object userState) : base(error, cancelled, userState)
        {
            Books = books;
        }

        public GetBooksByISBNCompletedEventArgs() : base(null, false, null)
        {
        }

        public GetBooksByISBNCompletedEventArgs(List<Book> books) : 
            base(null, false, null)
        {
            Books = books;
        }

        public List<Book> Books { get; set; }

        public int TotalResults { get; set; }

        public int CurrentPage { get; set; }

        /// <summary>
        /// Gets or sets the collection of StoreBookRequestResult objects that were not successfully retrieved.
        /// </summary>
        public List<FailedStoreBookRequest> FailedRequests { get; set; }
    
    
    }
}
