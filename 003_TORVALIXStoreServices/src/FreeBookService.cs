/*
 * Runs a free-book search off the calling thread. SearchAsync queues a work item that downloads an
 * Atom feed for the query, page size and page, turns each entry into a FreeBook and reports the
 * list through SearchAsyncComplete. The event fires on the worker thread and carries the requested
 * page and the IsPartOfEBooksSearch value read when it fires. Any exception while fetching or
 * parsing ends the whole search with FreeBooks set to null, so handlers must treat null as
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Web.Services;
using System.IO;

namespace TORVALIX.Store.Services
{
    /// <summary>
    /// FreeBooks is null when the search failed and an empty list when the feed had no entries.
    /// </summary>
    public class FreeBookEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates that the user wants these results in the search function
        /// </summary>
        public bool IsPartOfEbooksSearchResults { get; set; }
        
        /// <summary>
        /// List of free books
        /// </summary>
        public List<FreeBook> FreeBooks { get; set; }
        
        /// <summary>
        /// The page the free books were retrieved from
        /// </summary>
        public int Page { get; set; }
    }
    
    public class GutenbergFreeBookService
    {
        /// <summary>
        /// The entry, id, title, download and cover elements are read from the Atom namespace, and
        /// the creator, description and other metadata from the Dublin Core terms namespace.
        /// </summary>
        private const string AtomNSUri = "http://www.w3.org/2005/Atom";
        private const string DcNSUri = "http://purl.org/dc/terms";

        /// <summary>
        /// Indicates whether this search should be treated as part of
        /// the eBooks Search EBP
        /// </summary>
        public bool IsPartOfEBooksSearch { get; set; }

        /// <summary>
        /// Raised from the worker thread, so handlers that touch UI state must marshal back
        /// themselves.
        /// </summary>
        public event EventHandler<FreeBookEventArgs> SearchAsyncComplete;

        /// <summary>
        /// Searches for Gutenberg EBooks asynchronously
        /// </summary>
        /// <param name="query"></param>
        /// <param name="pageSize"></param>
        /// <param name="page"></param>
        public void SearchAsync(string query, int pageSize, int page)
        {
            // The lambda captures its own arguments, so several searches can run at once, and
            // their completions may arrive in any order, told apart only by Page.
            ThreadPool.QueueUserWorkItem((state) => GetGutenbergFreeBooks(query, pageSize, page));
        }
        
        /// <summary>
        /// Joins the three values with no separator; for example, query "cat" with page size 10 and
        /// page 1 gives "cat101".
        /// </summary>
        private static string GetCacheKey(string query, int pageSize, int page)
        {
            return String.Format("{0}{1}{2}", query, pageSize, page);
        }
        
        /// <summary>
        /// Runs on the thread-pool thread and builds the feed address from the platform
        /// configuration.
        /// </summary>
        private void GetGutenbergFreeBooks(string query, int pageSize, int page)
        {
            try
            {
                var request = WebRequest.Create(Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetGutenbergFreeBooksUrl(pageSize, page, query));
                // The timeout is in milliseconds, and when it expires GetResponse throws, so the
                // catch block reports a null list.
                request.Timeout = 10000;
                // The using blocks dispose the response and the stream even when loading or
                // parsing throws.
                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        var xDocument = XDocument.Load(stream);

                        var bookList = new List<FreeBook>();

                        // Descendants finds entries at any depth in document order, so the list
                        // keeps the feed's order.
                        foreach (var entry in xDocument.Descendants(XName.Get("entry", AtomNSUri)))
                        {
                            // Element returns null for a missing child, so reading Value throws,
                            // and the catch below then discards the whole page rather than
                            // skipping the one entry.
                            var isbn = entry.Element(XName.Get("id", AtomNSUri)).Value;
                            var title = entry.Element(XName.Get("title", AtomNSUri)).Value;
                            var downloadUrl = entry.Element(XName.Get("downloadurl", AtomNSUri)).Value;
                            var imageUrl = entry.Element(XName.Get("coverimageurl", AtomNSUri)).Value;
                            var author = entry.Element(XName.Get("creator", DcNSUri)).Value;
                            var summary = entry.Element(XName.Get("description", DcNSUri)).Value;
                            var language = entry.Element(XName.Get("language", DcNSUri)).Value;
                            var publisher = entry.Element(XName.Get("publisher", DcNSUri)).Value;
                            var subject = entry.Element(XName.Get("subject", DcNSUri)).Value;
                            var format = entry.Element(XName.Get("format", DcNSUri)).Value;
                            // A download address ending in ".epub" (case-sensitive) marks the book
                            // as EPUB; any other ending gets the other source type.
                            var bookType = downloadUrl.EndsWith(".epub") ? BookSourceType.EPUB : BookSourceType.Obfuscated_Full;

                            // The feed id fills all three ISBN fields, and the single creator
                            // becomes both Author and a one-element Authors list; new Uri throws
                            // on a relative or malformed address, which also fails the whole page.
                            var freeBook = new FreeBook
                                               {
                                                   Isbn13 = isbn,
                                                   Isbn = isbn,
                                                   PhysicalISBN = isbn,
                                                   _DownloadUri = downloadUrl,
                                                   DownloadUri = new Uri(downloadUrl),
                                                    Author = author,
                                                    Authors = new List<Author> { new Author { Name = author } },
                                                    BookSourceType = bookType,
                                                    BookDataTypeCode = BookDataTypeCode.Synthetic,
                                                    CanAddToCart = true,
                                                    Format = format,
                                                    Language = language,
                                                    Publisher = publisher,
                                                    Source = BookSources.Gutenberg,
                                                    Summary = summary,
                                                    Title = title
                                               };

                            bookList.Add(freeBook);
                        }

                        // Checked for null because raising an event that has no subscribers would
                        // throw a NullReferenceException.
                        if (SearchAsyncComplete != null)
                            SearchAsyncComplete(this, new FreeBookEventArgs { FreeBooks = bookList, IsPartOfEbooksSearchResults = IsPartOfEBooksSearch, Page = page});
                    }
                }
            }
            catch (Exception)
            {
                // Any failure, whether from the request, the XML load or a missing element, is
                // reported as a null FreeBooks list for the requested page.
                if (SearchAsyncComplete != null)
                    SearchAsyncComplete(this, new FreeBookEventArgs { FreeBooks = null, IsPartOfEbooksSearchResults = IsPartOfEBooksSearch, Page = page });
            }
        }
    }
}
