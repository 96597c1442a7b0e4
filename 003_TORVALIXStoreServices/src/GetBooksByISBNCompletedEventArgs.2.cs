/*
 * Carries the result of an asynchronous lookup of books by ISBN to its completion handler. The
 * base class holds the error, the cancellation flag and the user state. Books holds the books
 * received, and FailedRequests pairs an ISBN with the exception that stopped its request.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    public class FailedStoreBookRequest
    {
        public Exception RequestException { get; set; }
        public string ISBN { get; set; }
    }

    public class GetBooksByISBNCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        //Constructor to call if an exeption is encountered.
        public GetBooksByISBNCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        /// <summary>
        /// Used when a partial book list has to travel together with an error or a cancellation.
        /// </summary>
        public GetBooksByISBNCompletedEventArgs(List<Book> books, Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
            Books = books;
        }

        //Default constructor
        public GetBooksByISBNCompletedEventArgs() : base(null, false, null)        
        {
        }
        
        //Successful constructor which passes a list of received books
        public GetBooksByISBNCompletedEventArgs(List<Book> books) : base( null, false, null )
        {
            Books = books;
        }

        public List<Book> Books { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays null unless a caller assigns it after
        /// construction.
        /// </summary>
        public List<FailedStoreBookRequest> FailedRequests { get; set; }

    }
}
