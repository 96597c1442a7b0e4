/*
 * Carries the result of an asynchronous recommendations request to its completion handler, in the
 * same shape as the ISBN lookup arguments. The error, cancellation flag and user state sit in the
 * base class, the received books in Books, and per-ISBN failures in FailedRequests.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    public class GetRecommendationsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        //Constructor to call if an exeption is encountered.
        public GetRecommendationsCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        public GetRecommendationsCompletedEventArgs(List<Book> books, Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
            Books = books;
        }

        //Default constructor
        public GetRecommendationsCompletedEventArgs() : base(null, false, null)
        {
        }

        //Successful constructor which passes a list of received books
        public GetRecommendationsCompletedEventArgs(List<Book> books) : base(null, false, null)
        {
            Books = books;
        }

        public List<Book> Books { get; set; }

        /// <summary>
        /// Every constructor leaves this null; assign it after construction when failures need
        /// reporting.
        /// </summary>
        public List<FailedStoreBookRequest> FailedRequests { get; set; }

    }
}
