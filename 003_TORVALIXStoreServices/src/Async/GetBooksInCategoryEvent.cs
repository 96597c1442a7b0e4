using System;
using System.Collections.Generic;
using System.Linq;

namespace TORVALIX.Store.Services.Async
{
    public class GetBooksInCategoryEvent : EventArgs
    {
        /// <summary>
        /// The categoryid requested
        /// </summary>
        public string CategoryId { get; set; }
        /// <summary>
        /// The returned Books
        /// </summary>
        public List<TORVALIX.Data.Book> Books { get; set; }
        /// <summary>
        /// Pagesize requested
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// page requested
        /// </summary>
        public int Page { get; set; }

        public bool NoMoreBooks
        {
            get
            {
                // A page shorter than PageSize is taken as the last one; with PageSize 20, getting
                // 20 books still reports more, even if no more exist.
                return (Books == null || Books.Count < 1 || Books.Count < PageSize);
            }
        }


    }
}
