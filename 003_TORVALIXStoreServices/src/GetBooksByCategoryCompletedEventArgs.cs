/*
 * Event data for one page of books in a category. The caller sets the category id and name, the
 * page size, the total and the current page after construction. NoMoreBooks works out whether
 * paging should stop from Books and PageSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    public class GetBooksByCategoryCompletedEventArgs : AsyncCompletedEventArgs
    {
        public GetBooksByCategoryCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        public GetBooksByCategoryCompletedEventArgs(List<Book> books, Exception error, 
            bool cancelled, object userState) : base(error, cancelled, userState)
        {
            Books = books;
        }

        public GetBooksByCategoryCompletedEventArgs() : base(null, false, null)
        {
        }

        public GetBooksByCategoryCompletedEventArgs(List<Book> books) : 
            base(null, false, null)
        {
            Books = books;
        }

        public string CategoryId { get; set; }
        public string CategoryName { get; set; }
        public int PageSize { get; set; }
        /// <summary>
        /// True when Books is null, empty or shorter than PageSize; for example, PageSize 20 with
        /// 12 books gives true and with 20 books gives false. With PageSize 0, only a null or empty
        /// list counts.
        /// </summary>
        public bool NoMoreBooks
        {
            get { return (Books == null || Books.Count < 1 ||
                          Books.Count < this.PageSize); }
        }
        
        public List<Book> Books { get; set; }

        public int TotalResults { get; set; }

        public int CurrentPage { get; set; }
    }
}
