/*
 * Event data for a search: the matching store books and their facet list. The query, total
 * results, total pages and current page are set by no constructor, so the caller assigns them
 * after construction. Error, cancellation and user state come from the base class, and the two
 * constructors without error arguments report none.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TORVALIX.Data;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Store.Data;

namespace TORVALIX.Store.Services
{
    public class SearchCompletedEventArgs : AsyncCompletedEventArgs
    {
        public SearchCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        public SearchCompletedEventArgs(List<StoreBook> books, FacetList facetList, Exception error, 
            bool cancelled, object userState) : base(error, cancelled, userState)
        {
            Books = books;
            FacetList = facetList;
        }

        public SearchCompletedEventArgs() : base(null, false, null)
        {
        }

        public SearchCompletedEventArgs(List<StoreBook> books, FacetList facetList) : 
            base(null, false, null)
        {
            Books = books;
            FacetList = facetList;
        }

        public List<StoreBook> Books { get; set; }

        public int TotalResults { get; set; }

        public int CurrentPage { get; set; }

        public FacetList FacetList { get; set; }

        public int TotalPages { get; set; }

        public string Query { get; set; }

    }
}
