/*
 * Declares a service that fetches books for a list of ISBNs, reporting through GetBooksCompleted.
 */
using System;
using System.Collections.Generic;
using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    public interface IGetBooksByISBNService
    {
        event EventHandler<GetBooksByISBNCompletedEventArgs> GetBooksCompleted;
        int Timeout { get; set; }
        void GetBooksAsync(List<String> isbns);
    }
}
