/*
 * Declares a search service whose two SearchAsync overloads, plain or with a Filter, report
 * through SearchAccountCompleted.
 */
using System;
using System.Net.Cache;

using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    public interface ISearchService
    {
        int Timeout { get; set; }

        event EventHandler<SearchCompletedEventArgs> SearchAccountCompleted;

        void SearchAsync(string term);
        void SearchAsync(string term, Filter filter);
    }
}
