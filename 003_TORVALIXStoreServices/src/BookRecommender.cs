/*
 * Fetches book recommendations and reports them through one completion event. When owned books are
 * given, it builds a recommendation service URL from them, downloads XML asynchronously,
 * deserializes it into browse books and maps each one to a Book. With no books, it loads the
 * what's-new catalog and its first page of books on a pool thread and caches both in static
 * properties shared by every instance. Handlers must be attached to GetRecommendationsComplete
 * before GetRecommendationsAsync is called, because both paths read the same handler field when
 * they finish.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using TORVALIX.Data;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Store.Data;
using TORVALIX.Store.Services.CatalogBrowse;
using System.IO;
using System.Xml.Serialization;

namespace TORVALIX.Store.Services
{
	public class BookRecommender
	{
		public bool OnlyGetFirstRecommendedBook { get; set; }

		/// <summary>
		/// Static, so one load serves every instance, and the catalog is fetched again only while
		/// this stays null.
		/// </summary>
		public static Catalog WhatsNewCatalog { get; private set; }

		public static List<Book> WhatsNewCatalogBooks { get; private set; }
		
		private readonly DataExpirationSingleDayAccessor dataAccessor = new DataExpirationSingleDayAccessor();

		/// <summary>
		/// Makes blocking calls to the catalog browse client and runs on the pool thread that
		/// GetRecommendationsAsync queues.
		/// </summary>
		private void LoadWhatsNewCatalogAndBooks()
		{
			var catalogBrowseService = new CatalogBrowseServiceClient();

			var whatsNewCatalog = catalogBrowseService.GetCatalogs("WHATSNEW");

			if (whatsNewCatalog != null && whatsNewCatalog.Count > 0)
			{
				// Only the first returned catalog is kept.
				WhatsNewCatalog = whatsNewCatalog.Select(c => new Catalog
				{
					Id = c.CatalogId, 
					CurrentPage = 0, //Page always starts at 0 this may change in the future.
					Image = c.ImageUrl,
					Summary = c.Description, 
					Title = c.Title
				}).FirstOrDefault();
			}
			else
			{
				// earlier there was a fallback whats new using browse recommendations
				// now since we are fetching from catalog API no need to fetch from another source if not there from whats new simply ignore
				WhatsNewCatalog = null;
			}

			// When no catalog is found, WhatsNewCatalogBooks is left as it was and keeps any list
			// stored by an earlier load.
			if (WhatsNewCatalog != null)
			{
				// Only page 0 of the catalog's books is fetched.
				WhatsNewCatalogBooks = catalogBrowseService.GetCatalogBooks(WhatsNewCatalog.Id, 0);
			}
		}

		/// <summary>
		/// Owned books are sent to the recommendation engine; with none, the callback receives the
		/// shared what's-new list, which may be null.
		/// </summary>
		public void GetRecommendationsAsync(List<Book> books)
		{
			// A null or empty list falls through to the what's-new path.
			if (books != null && books.Count > 0)
			{
				GetRecommendationsInternalAsync(books);
				return;
			}

			ThreadPool.QueueUserWorkItem((state) =>
			{

				if (WhatsNewCatalog == null)
				{
					LoadWhatsNewCatalogAndBooks();
				}

				// Return the whats new
				if (this.cb != null)
				{
					// The books passed here are whatever the static list holds, so handlers must
					// accept a null Books list when no catalog was ever found.
					this.cb(this, new GetRecommendationsCompletedEventArgs(WhatsNewCatalogBooks));
				}

			});         
		}

		/// <summary>
		/// Takes the first word of the string, keeps only its digits
		/// and returns them as an integer, or 0 if there are none
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		private static int ExtractInteger(string s)
		{
			if (string.IsNullOrWhiteSpace(s))
			{
				return 0;
			}

			// The two reversals cancel each other, so the result is the digits of the first word
			// in their original order. For example, "352 pages" gives first word "352", reversed
			// "253", digits "253", reversed back "352", which parses to 352. "p.12a" gives 12.
			var reverseString = new string(s.Split(' ').First().Reverse().ToArray());
			var sb = new StringBuilder();
			foreach (var c in reverseString)
			{
				if (c >= '0' && c <= '9')
				{
					sb.Append(c);
				}
			}

			int returnNumber=0;
			// TryParse leaves 0 when no digits remain or when the digits exceed the int range,
			// such as "99999999999".
			var parseOk = Int32.TryParse(new string(sb.ToString().Reverse().ToArray()), out returnNumber);

			return returnNumber;
		}

		private void GetRecommendationsInternalAsync(IEnumerable<Book> books)
		{
			using (var webClient = new WebClient())
			{
				// Raises cb at most once, in one of three cases: the mapped list on success, or
				// every requested book listed as failed with the parse exception or the transport
				// error.
				webClient.DownloadStringCompleted += (o, e) =>
				{                   
					if (e.Error == null)
					{
					try
					{
						// The reply's root is ArrayOfBook with no namespace, so the serializer is
						// given that name instead of its default root name for List<BrowseBook>.
						var xmlAttribute = new XmlRootAttribute();
						xmlAttribute.ElementName = "ArrayOfBook";
						xmlAttribute.Namespace = "";

						var str = new StringReader(e.Result);

						var serializer = new XmlSerializer(typeof(List<BrowseBook>), xmlAttribute);

						var browseBooks = (List<BrowseBook>)serializer.Deserialize(str);

						// Any throw while mapping goes to the catch and fails the whole batch.
						// Examples are int.Parse on a non-numeric review count or a Convert call
						// on an unparsable flag.
						var recommendations = new List<Book>(browseBooks.Select((b) =>
						{
							var retRec = new Book
							{
								QueryingCategoryId = b.QueryingCategoryId,
								BTKey = b.PublisherKey,
								Title = b.Title,
								Isbn = b.ISBN,
								Isbn13 = b.ISBN,
								Price = (double)b.Price,
								ListPrice = System.Convert.ToDouble(b.ProductListPrice, CultureInfo.InvariantCulture),
								Author = b.Author,
								BookSourceType = BookSourceType.BTS,
								Publisher = b.PublisherName,
								PhysicalISBN = b.PhysicalKey,
								ProductAvailability = b.ProductAvailability,
								ProductAvailabilityInfo = b.ProductAvailabilityInfo,
								ProductTSN = b.ProductTSN,
								PublishedDate = b.PublishedDate,
								PromoDiscount = b.PromoDiscount,
								PromoText = b.PromoText,
								HasPromo = b.HasPromo,
								AlternateFormats = new List<TORVALIX.Data.AlternateFormat>(b.AlternateFormats),
								CanAddToCart = System.Convert.ToBoolean(b.ProductAddToCart),
								ContainsVideo = System.Convert.ToBoolean(b.ProductVideoTrailers),
								// CPSIA attributes
								IsCPSIAWarning = b.IsCPSIAWarnings,
								CPSIAWarning = b.CPSIAWarning,
								CPSIA_WarningCode = b.CPSIA_WarningCode,
								CPSIA_WarningAge = b.CPSIA_WarningAge,
								CPSIA_WarningShortDesc = b.CPSIA_WarningShortDesc,
								CPSIA_WarningLongDesc = b.CPSIA_WarningLongDesc,
								CPSIA_WarningHtmlDesc = b.CPSIA_WarningHtmlDesc,
								Currency = "USD",
								Format = b.ProductFormat,
								ReviewCnt = (!String.IsNullOrWhiteSpace(b.ProductReviewCount) ? (int?)int.Parse(b.ProductReviewCount) : null),
								Pages = ExtractInteger(b.ProductLength),
								PreviewAvailable = System.Convert.ToBoolean(b.ProductPreviewAvailable),
								PromoMessage = b.PromoText,
								PromoDescription = b.PromoDescription,
								Rating = (!String.IsNullOrWhiteSpace(b.ProductRating) ? (double?)double.Parse(b.ProductRating, CultureInfo.InvariantCulture) : null),
								Summary = b.ProductDescription,
								IsMajorsLoaded = true
							};

							// TotalPages is set to the same count as Pages.
							retRec.TotalPages = retRec.Pages;							
							
							return retRec;
						}));

						if (this.cb != null)
						{
							this.cb(this, new GetRecommendationsCompletedEventArgs
							{
								Books = recommendations,
								FailedRequests = new List<FailedStoreBookRequest>()
							});
						}
					}
					catch (Exception ex)
					{
						if (this.cb != null)
						{
							this.cb(this, new GetRecommendationsCompletedEventArgs
							{
								Books = null,
								FailedRequests = new List<FailedStoreBookRequest>(books.Select(b => new FailedStoreBookRequest
								{
									ISBN = b.Isbn,
									RequestException = ex
								}))
							});
						}
					}
				}
				else
				{
					if (cb != null)
					{
						cb(this, new GetRecommendationsCompletedEventArgs
						{
							Books = null,
							FailedRequests = new List<FailedStoreBookRequest>(books.Select(b => new FailedStoreBookRequest
							{
								ISBN = b.Isbn,
								RequestException = e.Error
							}))
						});
					}
				}
			};

				// The request URL is built from the owned books. The download completes later and
				// reports through the handler attached above.
				var url = new GenerateRecommendationServiceUrl().GenerateRequestUrl(books);

				webClient.DownloadStringAsync(new Uri(url));
			}
		}

		/// <summary>
		/// The custom accessors forward to cb, the single delegate that both the what's-new path
		/// and the recommendation path invoke.
		/// </summary>
		public event EventHandler<GetRecommendationsCompletedEventArgs> GetRecommendationsComplete
		{
			add { cb += value; }
			remove { cb -= value; }
		}
		private EventHandler<GetRecommendationsCompletedEventArgs> cb;
		private readonly IGetBooksByISBNService getBooksByISBNService;
		private const string RecommendationsModelNamespaceUri =
			"http://schemas.datacontract.org/2004/07/MirevexServices.Common.Recommendations.Model";
		public BookRecommender(IGetBooksByISBNService getBooksByISBNService)
		{
			this.getBooksByISBNService = getBooksByISBNService;
		}
	}
}
