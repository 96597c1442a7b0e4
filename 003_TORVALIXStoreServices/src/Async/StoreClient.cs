/*
 * Fetches browse categories, subcategories and pages of books from URLs built from the platform
 * configuration, and hands the parsed results to public delegate fields. Each Get method replaces
 * its MirevexWebClient field with a new one, attaches a completion handler and starts
 * OpenReadAsync. The handler parses the stream and invokes the matching delegate, passing an empty
 * list when something fails. Category lists go through one static XmlSerializer; book pages are
 * read element by element with LINQ to XML. Only the root category request retries, and Cancel
 * reaches only the latest book request.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Net;
using System.Xml.Serialization;
using System.ComponentModel;
using TORVALIX.Configuration;
using System.Xml.Linq;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Data;

namespace TORVALIX.Store.Services.Async {
    public class StoreClient {

        /// <summary>
        /// BTKey of the root Category for Browse.  This is where all categories start
        /// </summary>
        public const int RootCategoryId = 116;

        /// <summary>
        /// Upper bound for the growing retry timeout in GetCategoriesAsync: 300000 ms is 5 minutes.
        /// </summary>
        private const int FiveMinutesInMillisecs = 300000;

        private MirevexWebClient categoryClient = new MirevexWebClient();
        private MirevexWebClient subcategoryClient = new MirevexWebClient();
        private MirevexWebClient bookClient = new MirevexWebClient();

        /// <summary>
        /// TORVALIX.Store.Services.DTO does not have a default namespace resulting in the namespace of the calling project.
        /// In this case the namespace was TORVALIX.MirevexApp.Async and the deserialize would not work because the Category object
        /// was in a different namespace.  Used XmlRootAttribute to override this
        /// </summary>
        private static XmlSerializer _browseCategoryListSerializer = null;

        /// <summary>
        /// These are public delegate fields rather than events, so any caller can replace or invoke
        /// them; each must be assigned before its Get method completes, as the handlers call them
        /// directly.
        /// </summary>
        public EventHandler<GetCategoriesEvent> GetCategoriesCompleted;
        
        public EventHandler<GetCategoriesEvent> GetSubcategoriesCompleted;

        public EventHandler<GetBooksInCategoryEvent> GetBooksInCategoryCompleted;
        
        /// <summary>
        /// The url for the Browse RootCategoryId
        /// </summary>
        private Uri BrowseRootCategoryUri
        {
            get
            {
                // The Uri is rebuilt on every read, so each retry picks up the current
                // configuration.
                var url = TORVALIX.Configuration.Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetBrowseSubCategoriesUrl(TORVALIX.Configuration.Platform.Instance.StoreID, RootCategoryId, 100, 0);
                 return new Uri(url);
            }
        }
        
        /// <summary>
        /// TORVALIX.Store.Services.DTO does not have a default namespace resulting in the namespace of the calling project.
        /// In this case the namespace was TORVALIX.MirevexApp.Async and the deserialize would not work because the Category object
        /// was in a different namespace.  Used XmlRootAttribute to override this
        /// </summary>
        private static XmlSerializer BrowseCategoryListListSerializer
        {
            get
            {
                // Built lazily and kept for the process, since XmlSerializer instances made with
                // an XmlRootAttribute are not cached by the framework and generate a new assembly
                // each time. With no lock, two threads can both build one, and the last assignment
                // wins.
                if (_browseCategoryListSerializer == null)
                {
                    XmlRootAttribute xroot = new XmlRootAttribute();
                    xroot.ElementName = "ArrayOfCategory";
                    xroot.Namespace = "";
                    _browseCategoryListSerializer = new XmlSerializer(typeof(List<BrowseCategory>), xroot);
                }
                return _browseCategoryListSerializer;
            }
        }

        /// <summary>
        /// Gets the Categories for Browse based on the Store settings
        /// </summary>
        public void GetCategoriesAsync()
        {
            categoryClient = new MirevexWebClient();
            categoryClient.Timeout = 10000;
            // The handler stays attached to this client, so each retry below runs through this
            // same delegate again.
            categoryClient.OpenReadCompleted += delegate(object sender, OpenReadCompletedEventArgs args)
            {
                var error = true;
                if (args.Error == null)
                {
                    try
                    {
                        // An exception thrown by a GetCategoriesCompleted subscriber is caught
                        // here too, leaves error true and so triggers another request.
                        List<BrowseCategory> newCategories = BrowseCategoryListListSerializer.Deserialize(args.Result) as List<BrowseCategory>;
                        GetCategoriesEvent cEvent = new GetCategoriesEvent();
                        cEvent.Categories = newCategories;
                        GetCategoriesCompleted(this, cEvent);
                        error = false;
                    }
                    catch (Exception)
                    {
                    }
                }
                
                if (error ){
                    // sender is the client that completed, which is categoryClient unless
                    // GetCategoriesAsync was called again meanwhile.
                    var bwc = (MirevexWebClient)sender;
                    // increase the timeout and try again, until we hit 5 minutes
                    bwc.Timeout += 1000;
                    if (bwc.Timeout <= FiveMinutesInMillisecs)
                        bwc.OpenReadAsync(BrowseRootCategoryUri);
                    else
                    {
                        // give up
                        List<BrowseCategory> newCategories = new List<BrowseCategory>();
                        GetCategoriesEvent cEvent = new GetCategoriesEvent();
                        cEvent.Categories = newCategories;
                        GetCategoriesCompleted(this, cEvent);
                    }
                }

            };

            categoryClient.OpenReadAsync(BrowseRootCategoryUri);
        }

        /// <summary>
        /// Gets the SubCategories for the given category using BrowseCategoryList
        /// </summary>
        /// <param name="categoryID"></param>
        public void GetSubcategoriesAsync(int categoryID)
        {
            // Same URL builder as the root, with the given category in place of RootCategoryId; no
            // timeout is set here and there is no retry.
            Uri uri = new Uri(TORVALIX.Configuration.Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetBrowseSubCategoriesUrl(TORVALIX.Configuration.Platform.Instance.StoreID, categoryID, 100, 0));
            subcategoryClient = new MirevexWebClient();
            subcategoryClient.OpenReadCompleted += new OpenReadCompletedEventHandler(delegate(object sender, OpenReadCompletedEventArgs args)
             {
                 try
                 {
                     // args.Error is not checked first; reading args.Result on a failed request
                     // throws, which lands in the catch and yields an empty list.
                     List<BrowseCategory> newCategories = BrowseCategoryListListSerializer.Deserialize(args.Result) as List<BrowseCategory>;
                     GetCategoriesEvent cEvent = new GetCategoriesEvent();
                     cEvent.Categories = newCategories;
                     GetSubcategoriesCompleted(this, cEvent);

                 }
                 catch (System.Exception) //dserialization error
                 {
                     List<BrowseCategory> newCategories = new List<BrowseCategory>();
                     GetCategoriesEvent cEvent = new GetCategoriesEvent();
                     cEvent.Categories = newCategories;
                     GetSubcategoriesCompleted(this, cEvent);
                 }
                 
             });

            subcategoryClient.OpenReadAsync(uri);

        }


        /// <summary>
        /// Gets the books in the provided category.  Calls GetBooksInCategoryCompleted when completed
        /// </summary>
        /// <param name="category"></param>
        public void GetBooksInCategoryAsync(int categoryID, string publisherKey, int pageSize, int page)
        {

            // Read once when the call is made; every Book on the page gets this currency, falling
            // back to the store currency when no actual currency is set.
            string currency = UserSettings.Instance.ActualCurrency??UserSettings.Instance.StoreCurrency;
            bookClient = new MirevexWebClient();
            // Only publisherKey and page shape the request; categoryID and pageSize are just
            // copied into the completion event, where PageSize decides NoMoreBooks.
            Uri uri = new Uri(TORVALIX.Configuration.Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetBrowseBooksExUrl(TORVALIX.Configuration.Platform.Instance.StoreID, publisherKey, page));
            bookClient.OpenReadCompleted += new OpenReadCompletedEventHandler(delegate(object sender, OpenReadCompletedEventArgs args)
             {
                 if (args.Error == null)
                 {
                     try
                     {
                       XDocument xdoc = XDocument.Load(args.Result);
                      List<Book> books = new List<Book>();
                     foreach (var item in xdoc.Descendants("MiniBook"))
                     {
                         var queryingCategoryOut = item.Element("QueryingCategoryId");
                         var isbnOut = item.Element("Isbn");
                         var priceOut = item.Element("Price");
                         var listPriceOut = item.Element("ListPrice");
                         var titleOut = item.Element("Title");
                         var authorOut = item.Element("Author");
                         var btKeyOut = item.Element("BTKey");
                         var formatOut = item.Element("Format");
                         var frontCoverOut = item.Element("_FrontCover");
                         var productAvail = item.Element("ProductAvailability");

                         // Isbn is read before the null checks, so a MiniBook without an Isbn
                         // element throws and the whole page goes to the catch as an empty list.
                         string isbn = isbnOut.Value;

                         // A MiniBook missing any other of these elements is skipped, so a page
                         // can hold fewer books than pageSize; with pageSize 20 and one item
                         // skipped, 19 books make NoMoreBooks true.
                         if (titleOut != null && authorOut != null && queryingCategoryOut != null && priceOut != null && listPriceOut != null && btKeyOut != null && formatOut!= null)
                         {
                             // Prices parse with the invariant culture, so "12.50" reads the same
                             // under any thread culture; a value that does not parse throws and
                             // empties the whole page.
                             books.Add(new Book
                                 {
                                     QueryingCategoryId = Int32.Parse(queryingCategoryOut.Value),
                                     Isbn = isbn,
                                     Price = double.Parse(priceOut.Value, CultureInfo.InvariantCulture),
                                     ListPrice = double.Parse(listPriceOut.Value, CultureInfo.InvariantCulture),
                                     Title = titleOut.Value,
                                     Author = authorOut.Value,
                                     BTKey = btKeyOut.Value,
                                     Format = formatOut.Value,
                                     Currency = currency
                                 });
                         }
                     }
                     GetBooksInCategoryEvent cEvent = new GetBooksInCategoryEvent { CategoryId = categoryID.ToString(), Books = books, Page = page, PageSize = pageSize };
                     GetBooksInCategoryCompleted(this, cEvent);

                     }
                     catch (System.Exception) //deserialization error
                     {
                         GetBooksInCategoryEvent cEvent = new GetBooksInCategoryEvent { CategoryId = categoryID.ToString(), Books = new List<Book>(), Page = page, PageSize = pageSize };
                         GetBooksInCategoryCompleted(this, cEvent);
                     }
                 }
                 else
                 {

                     // A request error still raises the event, with an empty list, so listeners
                     // get an answer either way.
                     GetBooksInCategoryEvent cEvent = new GetBooksInCategoryEvent { CategoryId = categoryID.ToString(), Books = new List<Book>(), Page = page, PageSize = pageSize }; ;
                     GetBooksInCategoryCompleted(this, cEvent);
                 }

             });

            bookClient.OpenReadAsync(uri);
        }

        /// <summary>
        /// Cancels only the request started by the most recent GetBooksInCategoryAsync call, since
        /// each call replaces bookClient; category and subcategory requests keep running.
        /// </summary>
        public void Cancel()
        {
            if (bookClient != null)
            {
                bookClient.CancelAsync();
            }

        }

    }
}
