using System;
using System.Collections.Generic;
using System.Linq;
using TORVALIX.Data;
using TORVALIX.Configuration;
using TORVALIX.Store.Services.DTO;

namespace TORVALIX.Store.Services
{
    /// <summary>
    /// This class has functionality for generating a URL for BISAC codes for the 
    /// Isbn's of the books summary present in the cart. 
    /// </summary>
    class GenerateRecommendationServiceUrl
    {
        /// <summary>
        /// This method generates the URL for the BISAC Code and with the comma 
        /// separated Isbn's of the  books which are present in the cart.
        /// </summary>
        /// <param name="books">IEnumerable books</param>
        /// <returns>string URL</returns>
        public string GenerateRequestUrl(IEnumerable<Book> books)
        {
            // Each distinct ISBN found on the cart's books is joined into one comma-separated
            // string, which the platform turns into the recommendation URL.
            var CommaSeparatedISBN = GetCommaDelimitedISBNs(books);
            return Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetRecommendationEngineUrl(CommaSeparatedISBN);
        }

        /// <summary>
        /// This method compsoed the comma separated Isbn's and appends 
        /// them into a single string.
        /// </summary>
        /// <param name="books">IEnumerable books</param>
        /// <returns>comma separated Isbn's</returns>
        private static String GetCommaDelimitedISBNs(IEnumerable<Book> books)
        {
            string retVal = string.Empty;
            var isbns = GetISBNs(books);

            // GetISBNs is an iterator and never returns null, so an empty cart reaches the return
            // below as an empty string.
            if (isbns != null)
            {
                int i = 0;
                foreach (string isbn in isbns)
                {
                    // Blank entries are skipped, but the index still advances so the separator
                    // test stays aligned with the position in the full sequence.
                    if (!String.IsNullOrWhiteSpace(isbn))
                    {
                        retVal += isbn;
                        // Count() re-runs the iterator on every pass, and the run builds a fresh
                        // seen-list each time.
                        if (i < isbns.Count() - 1)
                        {
                            retVal += ",";
                        }
                    }
                    i++;
                }
            }

            return retVal;
        }

        /// <summary>
        /// This method returns the all Isbn's present in the IEnumerable object 
        /// wihtout anly duplication.
        /// </summary>
        /// <param name="books">IEnumerable books</param>
        /// <returns>Isbn's</returns>
        static IEnumerable<string> GetISBNs(IEnumerable<Book> books)
        {
            // This is the list of ISBNs already returned. The lambda below reads and adds to it,
            // so each ISBN is returned at most once for the whole run.
            var isbnNumbers = new List<string>();

            Func< string,bool> isValidIsbn = (isbn) =>
            {
                if (!String.IsNullOrWhiteSpace(isbn) && !isbnNumbers.Contains(isbn))
                {
                    isbnNumbers.Add(isbn);
                    return true;
                }
                return false;
            };

            // For each book the fields are tried in a fixed order: BestIsbn, Isbn, Isbn13,
            // MappedIsbn, then PhysicalISBN. A value shared by several fields is returned under
            // the first one.
            foreach (Book book in books)
            {
                if(isValidIsbn(book.BestIsbn))
                    yield return book.BestIsbn;
                if(isValidIsbn(book.Isbn))
                    yield return book.Isbn  ;
                if(isValidIsbn(book.Isbn13))
                    yield return book.Isbn13;
                if(isValidIsbn(book.MappedIsbn))
                    yield return book.MappedIsbn;
                // PhysicalISBN is checked only for blankness and is not added to the seen-list.
                if (!String.IsNullOrWhiteSpace(book.PhysicalISBN))
                    yield return book.PhysicalISBN;
            } 
        }
    }
}
