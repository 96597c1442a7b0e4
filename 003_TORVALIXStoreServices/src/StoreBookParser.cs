/*
 * Turns Content Cafe XML for one book into a StoreBook. CreateStoreBook first calls
 * CombineRequestItems, which needs at least one request item and looks for a product item whose
 * EFormat is "XPS" in the first request item. It then merges every product item of that request
 * into one, copying the XPS item last so that its non-blank fields win. CopyProductItemDetails
 * overwrites a scalar field only when the source value is not blank, and appends the string-array
 * fields through AddStringArray. CreateStoreBook then requires a title, an author, an ISBN and a
 * parseable publication date, and wraps any failure, including its own checks, in a
 * StoreBookParsingException.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Security.Cryptography;
using System.Collections.Generic;
using TORVALIX.Data;
using ContentCafe;
using TORVALIX.Configuration;

namespace TORVALIX.Store.Services
{
    /// <summary>
    /// Class used to create StoreBooks from Xml Data.
    /// </summary>
    public class StoreBookParser
    {
        /// <summary>
        /// Combines two arrays of strings. 
        /// </summary>
        /// <returns>The combined arrays.</returns>
        private static string[] AddStringArray(string[] first, string[] second)
        {
            //If either is null, no need to combine.
            if (first == null)
            {
                // When first is null, the second array is returned itself, and it may also be
                // null; no copy is made.
                return second;
            }
            if (second == null)
            {
                // Here first is returned itself, so the caller's result may be the same array
                // object as an input.
                return first;
            }

            //Combine.
            List<string> combined = new List<string>();
            combined.AddRange(first);
            combined.AddRange(second);
            // Order is kept: first {"a"} and second {"b","c"} give {"a","b","c"}. A new array is
            // built only when both inputs are non-null.
            return combined.ToArray();
        }

        /// <summary>
        /// Combines all ProductItems in a RequestItem into a single ProductItem.  This is 
        /// necessary for certain fields returning nothing for the XPS item we use (such as 
        /// Author).
        /// </summary>
        /// <param name="ccx">The Content Cafe data.</param>
        /// <returns>The combined ProductItem, or null if no XPS item is found.</returns>
        public static ProductItem CombineRequestItems(ContentCafeXML ccx)
        {
            ProductItem finalItem = new ProductItem();

            //Make sure we got some request items.
            if (ccx == null || ccx.RequestItems == null || ccx.RequestItems.RequestItem.Count() == 0)
            {
                // Null input and an empty request list both raise this plain Exception. When
                // called from CreateStoreBook, it is caught and rewrapped there.
                throw new Exception("RequestItems is null or empty");
            }

            //Find the XPS product item.
            int counter = 0;
            int xpsItemIndex = -1;
            // Only the first request item is searched and merged; any further request items are
            // ignored.
            foreach (ProductItem item in ccx.RequestItems.RequestItem[0].ProductItems)
            {
                if (item.EFormat != null && item.EFormat.Value.Equals("XPS"))
                {
                    // There is no break, so with several XPS items the index of the last one is
                    // kept. For example, formats [null, "XPS", "XPS"] give index 2. The comparison
                    // is case-sensitive.
                    xpsItemIndex = counter;
                }
                counter++;
            }

            //Make sure we got the XPS product item.
            if (xpsItemIndex == -1)
            {
                // Without an XPS item nothing is merged. CreateStoreBook turns this null into a
                // "Null product item" parse exception.
                return null;
            }

            //Build a ProductItem that combines all product items.
            foreach (ProductItem item in ccx.RequestItems.RequestItem[0].ProductItems)
            {
                // Items are applied in list order, so for each scalar field the value kept comes
                // from the last item that had it non-blank.
                CopyProductItemDetails(finalItem, item);
            }

            //Now, copy the XPS item details over.
            ProductItem xpsItem = ccx.RequestItems.RequestItem[0].ProductItems[xpsItemIndex];
            // Applying the XPS item after the loop lets its non-blank fields override values taken
            // from other items. Fields it leaves blank keep whatever the other items supplied.
            CopyProductItemDetails(finalItem, xpsItem);

            //And we need the physical formats.
            finalItem.PhysicalFormats = xpsItem.PhysicalFormats;
            return finalItem;
        }

        /// <summary>
        /// Copies details from one ProductItem to another.
        /// </summary>
        /// <param name="finalItem">The ProductItem to holds all the data.</param>
        /// <param name="productItem">The ProductItem to copy details from.</param>
        private static void CopyProductItemDetails(
            ProductItem finalItem,
            ProductItem productItem)
        {
            // Each scalar field is copied only when the source is not null, empty or whitespace,
            // so a blank value never erases one set by an earlier item.
            if (!string.IsNullOrWhiteSpace(productItem.Active))
            {
                finalItem.Active = productItem.Active;
            }
            if (!string.IsNullOrWhiteSpace(productItem.Author))
            {
                finalItem.Author = productItem.Author;
            }
            if (!string.IsNullOrWhiteSpace(productItem.BTKey))
            {
                finalItem.BTKey = productItem.BTKey;
            }

            if (!string.IsNullOrWhiteSpace(productItem.CPSIA_Warning))
            {
                finalItem.CPSIA_Warning = productItem.CPSIA_Warning;
            }
            if (!string.IsNullOrWhiteSpace(productItem.Created))
            {
                finalItem.Created = productItem.Created;
            }
            if (!string.IsNullOrWhiteSpace(productItem.Depth))
            {
                finalItem.Depth = productItem.Depth;
            }
            if (!string.IsNullOrWhiteSpace(productItem.Dewey))
            {
                finalItem.Dewey = productItem.Dewey;
            }
            if (!string.IsNullOrWhiteSpace(productItem.DiscountKey))
            {
                finalItem.DiscountKey = productItem.DiscountKey;
            }

            if (!string.IsNullOrWhiteSpace(productItem.Edition))
            {
                finalItem.Edition = productItem.Edition;
            }
            // For wrapped fields, the whole wrapper is assigned, but only after both the wrapper
            // and its Value have been checked.
            if (productItem.EFormat != null && !string.IsNullOrWhiteSpace(productItem.EFormat.Value))
            {
                finalItem.EFormat = productItem.EFormat;
            }
            if (productItem.ESupplier != null && !string.IsNullOrWhiteSpace(productItem.ESupplier.Value))
            {
                finalItem.ESupplier = productItem.ESupplier;
            }

            if (productItem.Format != null && !string.IsNullOrWhiteSpace(productItem.Format.Value))
            {
                finalItem.Format = productItem.Format;
            }
            if (!string.IsNullOrWhiteSpace(productItem.Height))
            {
                finalItem.Height = productItem.Height;
            }
            // ID is copied without any check, so its final value is whatever the last item copied,
            // the XPS item, holds.
            finalItem.ID = productItem.ID;
            if (productItem.ISBN != null && !string.IsNullOrWhiteSpace(productItem.ISBN))
            {
                finalItem.ISBN = productItem.ISBN;
            }
            if (!string.IsNullOrWhiteSpace(productItem.ISSN))
            {
                finalItem.ISSN = productItem.ISSN;
            }

            if (productItem.Language != null && !string.IsNullOrWhiteSpace(productItem.Language.Value))
            {
                finalItem.Language = productItem.Language;
            }
            if (!string.IsNullOrWhiteSpace(productItem.LCCN))
            {
                // The source's LCCN is stored in the target's LCClass field, not in an LCCN field.
                finalItem.LCClass = productItem.LCCN;
            }
            if (!string.IsNullOrWhiteSpace(productItem.LexileCode))
            {
                finalItem.LexileCode = productItem.LexileCode;
            }
            if (!string.IsNullOrWhiteSpace(productItem.ListPrice))
            {
                finalItem.ListPrice = productItem.ListPrice;
            }

            if (!string.IsNullOrWhiteSpace(productItem.Pagination))
            {
                finalItem.Pagination = productItem.Pagination;
            }
            if (productItem.Product != null && !string.IsNullOrWhiteSpace(productItem.Product.Value))
            {
                finalItem.Product = productItem.Product;
            }
            if (!string.IsNullOrWhiteSpace(productItem.PubDate))
            {
                finalItem.PubDate = productItem.PubDate;
            }

            if (productItem.RatingGradeLevel != null && !string.IsNullOrWhiteSpace(productItem.RatingGradeLevel.Value))
            {
                finalItem.RatingGradeLevel = productItem.RatingGradeLevel;
            }
            if (productItem.Report != null && !string.IsNullOrWhiteSpace(productItem.Report.Value))
            {
                finalItem.Report = productItem.Report;
            }
            if (!string.IsNullOrWhiteSpace(productItem.Returnable))
            {
                finalItem.Returnable = productItem.Returnable;
            }
            if (!string.IsNullOrWhiteSpace(productItem.Series))
            {
                finalItem.Series = productItem.Series;
            }

            if (productItem.Source != null && !string.IsNullOrWhiteSpace(productItem.Source.Value))
            {
                finalItem.Source = productItem.Source;
            }
            if (productItem.Supplier != null && !string.IsNullOrWhiteSpace(productItem.Supplier.Value))
            {
                finalItem.Supplier = productItem.Supplier;
            }
            if (productItem.Title != null && !string.IsNullOrWhiteSpace(productItem.Title.Value))
            {
                finalItem.Title = productItem.Title;
            }

            if (!string.IsNullOrWhiteSpace(productItem.UPC))
            {
                finalItem.UPC = productItem.UPC;
            }
            if (!string.IsNullOrWhiteSpace(productItem.Updated))
            {
                finalItem.Updated = productItem.Updated;
            }
            if (!string.IsNullOrWhiteSpace(productItem.Volume))
            {
                finalItem.Volume = productItem.Volume;
            }
            if (!string.IsNullOrWhiteSpace(productItem.Weight))
            {
                finalItem.Weight = productItem.Weight;
            }
            if (!string.IsNullOrWhiteSpace(productItem.Width))
            {
                finalItem.Width = productItem.Width;
            }

            // Array fields accumulate instead of being overwritten: each item's entries are
            // appended after those gathered so far.
            finalItem.Attribute = AddStringArray(
                finalItem.Attribute,
                productItem.Attribute);
            finalItem.GeneralSubject = AddStringArray(
                finalItem.GeneralSubject,
                productItem.GeneralSubject);
            finalItem.LibrarySubject = AddStringArray(
                finalItem.LibrarySubject,
                productItem.LibrarySubject);
            finalItem.ReviewCode = AddStringArray(
                finalItem.ReviewCode,
                productItem.ReviewCode);
        }

        /// <summary>
        /// Method used to create a StoreBook (from the data store)
        /// from ContentCafe data.
        /// </summary>
        /// <returns>A store book from the ContentCafe data.</returns>
        public static StoreBook CreateStoreBook(ContentCafeXML ccx)
        {
            
            try
            {
                // Exceptions thrown by CombineRequestItems, including its empty-input Exception,
                // are caught below and rewrapped.
                var item = CombineRequestItems(ccx);
                if (item == null)
                {
                    // This and every other StoreBookParsingException thrown inside the try reaches
                    // the catch below. Callers therefore receive "Unknown error creating
                    // StoreBook", with this exception passed in as ex.
                    throw new StoreBookParsingException("Null product item");
                }
                string title = string.Empty;
                // Title is required. A missing wrapper or a blank Value aborts parsing.
                if ((item.Title != null) && (!string.IsNullOrWhiteSpace(item.Title.Value)))
                {
                    title = item.Title.Value;
                }
                else
                {
                    throw new StoreBookParsingException("Missing book title in product details");
                }
                string author = string.Empty;
                if (!string.IsNullOrWhiteSpace(item.Author))
                {
                    author = item.Author;
                }
                else
                {
                    throw new StoreBookParsingException("Missing author in product details");
                }

                string isbn = string.Empty;
                string frontCoverUrl = string.Empty;
                // The ISBN is required because it is also the key for building the cover image
                // URL.
                if (!string.IsNullOrWhiteSpace(item.ISBN))
                {
                    isbn = item.ISBN;
                    // A result that is not an absolute URI makes new Uri throw when the book is
                    // built below, and that error is wrapped by the catch as well.
                    frontCoverUrl = Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetImageCoverLargeUrl(item.ISBN);
                }
                else
                {
                    throw new StoreBookParsingException("Missing ISBN in product details");
                }

                DateTime publishedDate = DateTime.Now;
                DateTime? publishDateValue = null;
                // TryParse uses the current culture, and the DateTime.Now start value is
                // overwritten by it. A null, empty or unparseable PubDate fails here and aborts
                // the whole book.
                if (DateTime.TryParse(item.PubDate, out publishedDate))
                {
                    publishDateValue = publishedDate;
                }
                else
                {
                    throw new StoreBookParsingException("Missing PubDate in product details");
                }

                //Parse out the book price.
                Double bookPrice = 0;
                if (!string.IsNullOrWhiteSpace(item.ListPrice))
                {
                    // A failed parse sets bookPrice to 0 instead of throwing, so a malformed
                    // ListPrice gives a price of 0. For example, "12.99" gives 12.99 in a culture
                    // whose decimal separator is a dot, and "n/a" gives 0.
                    Double.TryParse(item.ListPrice, out bookPrice);
                }
                // Series, language, edition and the CPSIA warning are optional and fall back to
                // empty strings.
                string series = string.Empty;
                if (!string.IsNullOrWhiteSpace(item.Series))
                {
                    series = item.Series;
                }
                string language = string.Empty;
                if ((item.Language != null) && (!string.IsNullOrWhiteSpace(item.Language.Value)))
                {
                    language = item.Language.Value;
                }
                string edition = string.Empty;
                if (!string.IsNullOrWhiteSpace(item.Edition))
                {
                    edition = item.Edition;
                }
                string cpSiaWarning = string.Empty;
                if (!string.IsNullOrWhiteSpace(item.CPSIA_Warning))
                {
                    cpSiaWarning = item.CPSIA_Warning;
                }
                string ageGroup = string.Empty;
                // Only a null RatingGradeLevel uses the localized fallback. A wrapper that exists
                // but has a blank Value gives that blank age group.
                if (item.RatingGradeLevel != null)
                {
                    ageGroup = item.RatingGradeLevel.Value;
                }
                else
                {
                    ageGroup = LocalStringExtension.Lookup("store_book_detail_no_rating");
                }

                // IsCPSIAWarning is true exactly when non-empty warning text was found. Currency
                // is always "USD", whatever the data says.
                StoreBook storeBookResult = new StoreBook()
                {
                    Title = title,
                    Author = author,
                    Isbn = isbn,
                    FrontCover = new Uri(frontCoverUrl),
                    Price = bookPrice,
                    PublishedDate = publishDateValue,
                    Series = series,
                    Language = language,
                    IsCPSIAWarning = !string.IsNullOrEmpty(cpSiaWarning),
                    CPSIAWarning = cpSiaWarning,
                    AgeGroup = ageGroup,
                    ProductEdition = edition,
                    Currency = "USD"
                };

                return storeBookResult;
            }

            catch (Exception ex)
            {
                // Every failure inside the try, whether a specific parse exception, a null item or
                // a Uri error, reaches the caller as this one exception type, with the original
                // passed as ex.
                throw new StoreBookParsingException("Unknown error creating StoreBook", ex);
            }
            
        }
    }
}
