using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Store.Services.DTO;

namespace TORVALIX.Store.Services.CatalogBrowse
{
    /// <summary>
    /// A catalog as CatalogBrowse.svc lists it.
    /// </summary>
    [XmlType("Catalog")]
    public class CatalogInfo
    {
        public string CatalogId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
    }

    /// <summary>
    /// Reads catalogs (what's new, featured categories, special collections) and their books from
    /// CatalogBrowse.svc. The calls block; run them off the UI thread.
    /// </summary>
    public class CatalogBrowseServiceClient
    {
        private static readonly XmlSerializer _catalogsSerializer = new XmlSerializer(typeof(List<CatalogInfo>), new XmlRootAttribute("ArrayOfCatalog") { Namespace = "" });
        private static readonly XmlSerializer _booksSerializer = new XmlSerializer(typeof(List<BrowseBook>), new XmlRootAttribute("ArrayOfBook") { Namespace = "" });

        /// <summary>
        /// The catalogs listed under a code ("WHATSNEW", "FEATURED", "COLLECTIONS"), or null when
        /// the service cannot be read.
        /// </summary>
        public List<CatalogInfo> GetCatalogs(string code)
        {
            var urls = Platform.Instance.MirevexServicesUrls.EnvironmentUrls;
            return Read(urls.GetCatalogBrowseCatalog(Platform.Instance.StoreID, code), _catalogsSerializer) as List<CatalogInfo>;
        }

        /// <summary>
        /// A page of a catalog's books, or null when the service cannot be read.
        /// </summary>
        public List<Book> GetCatalogBooks(string catalogId, int page)
        {
            var urls = Platform.Instance.MirevexServicesUrls.EnvironmentUrls;
            var books = Read(urls.GetCatalogBrowseBooks(Platform.Instance.StoreID, catalogId, page), _booksSerializer) as List<BrowseBook>;
            return books == null ? null : books.Select(b => ToBook<Book>(b)).ToList();
        }

        private static object Read(string url, XmlSerializer serializer)
        {
            try
            {
                using (var client = new MirevexWebClient { Timeout = 10000 })
                {
                    return serializer.Deserialize(new StringReader(client.DownloadString(new Uri(url))));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A store book made from a browse book.
        /// </summary>
        internal static T ToBook<T>(BrowseBook b) where T : Book, new()
        {
            double listPrice;
            double.TryParse(b.ProductListPrice, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out listPrice);
            return new T
            {
                QueryingCategoryId = b.QueryingCategoryId,
                BTKey = b.PublisherKey,
                Title = b.Title,
                Isbn = b.ISBN,
                Price = (double)b.Price,
                ListPrice = listPrice,
                Author = b.Author,
                Publisher = b.PublisherName,
                ProductTSN = b.ProductTSN,
                Format = b.ProductFormat,
                Summary = b.ProductDescription,
                PreviewAvailable = string.Equals(b.ProductPreviewAvailable, "true", StringComparison.OrdinalIgnoreCase),
                BookSourceType = BookSourceType.BTS,
                Currency = UserSettings.Instance.ActualCurrency ?? UserSettings.Instance.StoreCurrency,
                IsMajorsLoaded = true
            };
        }
    }
}
