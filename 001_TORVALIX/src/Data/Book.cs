/*
 * Holds one book's catalog, store and rating data as a bindable, XML-serializable object. Setters
 * normalize what arrives: ISBN "" and "empty" become null, title and summary are HTML-decoded, and
 * page counts are clamped at zero. Read-only members derive prices, dates, dimensions and a book
 * type from the stored fields, formatting money through CurrencyHelper and text through Lookup.
 * The front cover is found through ImageCoverAccessor on first read, and a background fetch later
 * replaces it with the cached file and raises FrontCover. Members marked XmlIgnore stay out of
 * XML, and string proxies such as _DownloadUri carry a Uri through serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using TORVALIX.Globalization;
using TORVALIX.Web.Services;
using TORVALIX.ImageCovers;
using System.IO;

namespace TORVALIX.Data
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read a StoreBook wherever a Book is expected; the
    /// root and the type share the namespace given here, and a document must use it to deserialize.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://schemas.datacontract.org/2004/07/TORVALIX.Data")]
    [XmlInclude(typeof(StoreBook))]
    [XmlRoot(Namespace = "http://schemas.datacontract.org/2004/07/TORVALIX.Data", IsNullable = false, ElementName = "Book")]
    public class Book : BindableObject
    {
        /// <summary>
        /// Rating starts null to mean no rating; Summary goes through its setter, so it starts as
        /// an empty string rather than null.
        /// </summary>
        public Book()
        {
            Rating = null;
            Summary = string.Empty;
            IsDetailAvailable = true;
        }

        /// <summary>
        /// A 13-character argument sets both Isbn13 and Isbn, and any other length sets only Isbn,
        /// so BestIsbn then falls back to Isbn; the argument must not be null, since its Length is
        /// read first.
        /// </summary>
        public Book(string isbn)
            : this()
        {
            if (isbn.Length == 13)
            {
                this.Isbn13 = isbn;
            }
            this.Isbn = isbn;
        }
        
        #region

        /// <summary>
        /// Overloads object.Equals rather than overriding it. The same reference is equal. When
        /// both ISBNs are set they alone decide and the titles are ignored; when both are null the
        /// titles decide; one null ISBN against one set ISBN is unequal. For example, two books
        /// with Isbn null and Title "A" are equal, while Isbn "1" against Isbn null is not. The
        /// argument must not be null.
        /// </summary>
        public bool Equals(Book book)
        {
            if (ReferenceEquals(this, book))
            {
                return true;
            }

            if (Isbn != null && book.Isbn != null)
            {
                return Isbn == book.Isbn;
            }

            return Isbn == null && book.Isbn == null && Title == book.Title;
        }

        #endregion

        #region Properties
        public int QueryingCategoryId { get; set; }


        string _title;
        public bool IsGoodReadsLoaded = false;
        public bool IsContentCafeLoaded = false;
        public bool IsMajorsLoaded = false;
        public bool AgencyModel;
        public List<ProductAttribute> ProductAttributes = new List<ProductAttribute>(); //contains product attributes in the form of Code:Value.  Currently there are also members representing valid codes in this list
        public string ProductTSN { get; set; }                  //Product:TSN
        ProductAvailability _productAvailability;               //Product:Availability
        string _productAvailabilityInfo;
        public string PhysicalISBN { get; set; }                //if the ProductIdentifiers returns a GTIN13 value, then this will be populated
        string _isbn;
        public bool IsDetailAvailable { get; set; }
        public bool CanAddToCart { get; set; }
        /// <summary>
        /// The review lists are left out of XML, so a deserialized book starts with both empty and
        /// they must be filled again.
        /// </summary>
        [XmlIgnore]
        public List<Review> Reviews = new List<Review>();            //Local Reviews from table
        [XmlIgnore]
        public List<Review> FriendReviews = new List<Review>();      //User's reviews
        public ProductAvailability ProductAvailability
        {
            get { return _productAvailability; }
            set { _productAvailability = value; }
        }

        public string ProductAvailabilityInfo
        {
            get { return _productAvailabilityInfo; }
            set { _productAvailabilityInfo = value; }
        }

        public string ProductAvailabilityDescription { get; set; } 
        public string ProductEditionCode { get; set; }          //Product:Edition
        public string ProductEditionValue { get; set; }          //Product:Edition
        public string ProductOrigin { get; set; }               //Product:Origin
        public string AlternateKeyType { get; set; }            //Product:AlternateKeyType
        public string AlternateKeyValue { get; set; }           //Product:AlternateKeyValue
        public string BindingTypeCode { get; set; }             //Product:Binding
        public string BindingTypeValue { get; set; }            //Product:Binding
        public string ProductTypeCode { get; set; }             //Product:Type
        public string ProductTypeValue { get; set; }            //Product:Type
        public string ProductLineCode { get; set; }             //Product:ProductLine
        public string ProductLineValue { get; set; }            //Product:ProductLine
        public int ProductRank { get; set; }                    //Product:ProductRank
        public string ProductFileSize { get; set; }
        public bool ProductInStock { get; set; }
        public bool ProductBuyNow { get; set; }
        public bool ProductPreOrder { get; set; }
        public bool ProductBackOrder { get; set; }
        public bool ProductReturnable { get; set; }
        public bool ProductIntlRestricted { get; set; }
        public bool ProductSalesRestricted { get; set; }
        public bool ProductCouponAvailable { get; set; }
        public double? ProductStarRating { get; set; }          //Product:StarRating:100..500
        public string AgencyTitle { get; set; }
        public string ProductStatusMessage { get; set; }        //Replaces InStock, BuyNow, BackOrder, NotYetReleased, NotOrderable etc.
        public bool ProductIsaBundle { get; set; }              //is a bundle (will contain components)
        public bool ProductIsaComponent { get; set; }           //is a special component (bundles and components are not sellable at the same time)
        public bool ProductMusicTracks { get; set; }
        public bool ProductVideoTrailers { get; set; }
        public DateTime? PublishedDate { get; set; }
        /// <summary>
        /// Formats with ToShortDateString, so the text follows the current culture; without a date
        /// the literal "Unknown" is returned, not a localized string.
        /// </summary>
        public string Published
        {
            get 
            {
                if(PublishedDate.HasValue)
                {
                    return PublishedDate.Value.ToShortDateString() ;
                }
                else
                    return "Unknown";
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                // The value is decoded on every set, so assigning an already decoded title decodes
                // it again. "&amp;lt;" becomes "&lt;" on the first set and "<" on the second.
                if (value != null)
                {
                    _title = HttpUtility.HtmlDecode(value);
                }
                else
                {
                    _title = value;
                }
            }
            
        }
        public string Isbn
        {
            get
            {
                return _isbn;
            }
            set
            {
                // Stores null for "" and "empty", so callers only need to compare against null;
                // other values, including whitespace, are kept as given.
                _isbn = value == "" || value == "empty" ? null : value; 
            }
        }
        
        public string Isbn13 { get; set; }
        //The ISBN that all related books are mapped to
        public string MappedIsbn { get; set; }
        
        public string GoodreadsBookId { get; set; }
        public string BTKey { get; set; }
        /// <summary>
        /// Prefers Isbn13 when it is non-empty; otherwise returns Isbn, which may be null.
        /// </summary>
        public string BestIsbn
        {
            get
            {
                return !string.IsNullOrEmpty(Isbn13) ? Isbn13 : Isbn;
            }
        }

        string _series;
        public string Series
        {
            get
            {
                // Never returns null or empty: a missing series reads as "None", and writing that
                // value back stores the literal "None".
                if (string.IsNullOrEmpty(this._series)) return "None";
                return _series;
            }
            set
            {
                this._series = value;
            }
        }

        private int _currentPage;
        public int CurrentPage
        {
            get
            {
                return this._currentPage;
            }
            set
            {
                // Negative pages clamp to 0, and the change event fires only when the stored value
                // actually changes, so setting -3 while the value is 0 raises nothing.
                if (value < 0) value = 0;
                if (this._currentPage != value)
                {
                    this._currentPage = value;
                    RaisePropertyChanged("CurrentPage");
                }
            }

        }
        
        private int _totalPages;
        public int TotalPages
        {
            get
            {
                return this._totalPages;
            }
            set
            {
                // Clamps negatives to 0 like CurrentPage but raises no change notification, so
                // bindings don't see updates.
                if (value < 0) value = 0;
                this._totalPages = value;
            }
        }



        public double? Rating { get; set; }
        public int? RatingsCnt { get; set; }
        public string RatingsDist { get; set; }

        public bool IsCPSIAWarning { get; set; }
        public string CPSIAWarning { get; set; }
        public int? CPSIA_WarningCode { get; set; }
        public int? CPSIA_WarningAge { get; set; }
        public string CPSIA_WarningShortDesc { get; set; }
        public string CPSIA_WarningLongDesc { get; set; }
        public string CPSIA_WarningHtmlDesc { get; set; }

        public string ProductEdition { get; set; }

        [XmlIgnore]
        public Uri DownloadUri { get; set; }
        /// <summary>
        /// Serialization proxy for the ignored DownloadUri: null or empty input leaves DownloadUri
        /// unchanged, and a string that isn't an absolute URI makes the Uri constructor throw.
        /// </summary>
        public string _DownloadUri
        {
            get
            {
                if (DownloadUri != null)
                    return DownloadUri.ToString();
                return null;

            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    DownloadUri = new Uri(value);
                }
            }
        }

        #region ReviewCnt
        /// <summary>
        /// Returns the number of reviews available for the book.
        /// </summary>
        public int? ReviewCnt { get; set; }

        public int? FriendReviewCnt { get; set; }
        #endregion

        public string Currency { get; set; }

        private double _Price;
        public double Price
        {
            get
            {
                return _Price;
            }
            set
            {
                _Price = value;
            }
        }

        /// <summary>
        /// UserPrice and the other computed price members are XmlIgnore; only their inputs Price,
        /// ListPrice, PromoDiscount and Currency carry them through XML.
        /// </summary>
        [XmlIgnore]
        public double UserPrice
        {
            get
            {
                double value = Price;
                // Math.Round with two digits uses midpoint-to-even rounding; for example, 9.999
                // becomes 10.
                return Math.Round(value, 2);
            }
        }

        [XmlIgnore]
        public string UserPriceString
        {
            get
            {
                // Formats UserPrice with Currency through CurrencyHelper; the ListPrice and
                // PromoDiscount strings below follow the same pattern.
                return CurrencyHelper.PriceToString(Currency, UserPrice);
            }
        }


        private double _ListPrice;
        public double ListPrice
        {
            get
            {
                return _ListPrice;
            }
            set
            {
                try
                {
                    _ListPrice = value;
                }
                catch (Exception)
                {
                }
            }
        }

        [XmlIgnore]
        public double UserListPrice
        {
            get
            {
                double value = ListPrice;
                return Math.Round(value, 2);
            }
        }

        [XmlIgnore]
        public string UserListPriceString
        {
            get
            {
                return CurrencyHelper.PriceToString(Currency, UserListPrice);
            }
        }

        public string PromoMessage { get; set; }
        public string PromoDescription { get; set; }

        [XmlIgnore]
        private string _PromoText;
        public string PromoText 
        {
            get
            {
                // A null or empty stored text falls back to the localized
                // store_book_detail_promotion string.
                if (!String.IsNullOrEmpty(_PromoText))
                    return _PromoText;
                    return "store_book_detail_promotion".Lookup();
            } 
            set
            {
                _PromoText = value;
            }
        }

        public bool HasPromo { get; set; }

        /// <summary>
        /// The public field is kept out of XML, and the value travels through the PromoDiscount
        /// property instead.
        /// </summary>
        [XmlIgnore]
        public double _PromoDiscount;
        public double PromoDiscount
        {
            get
            {
                return _PromoDiscount;
            }
            set
            {
                try
                {
                    _PromoDiscount = value;
                }
                catch (Exception)
                {
                }
            }
        }

        [XmlIgnore]
        public string PromoDiscountString
        {
            get
            {
                return CurrencyHelper.PriceToString(Currency, PromoDiscount);
            }
        }

        [XmlIgnore]
        public double UserSellingPrice
        {
            get
            {
                // Without a Currency the selling price reads as 0, whatever Price holds; otherwise
                // it is Price minus PromoDiscount rounded to two digits, so 10 and 2.5 give 7.5.
                if (!string.IsNullOrEmpty(Currency))
                {
                    double value = Price - PromoDiscount;
                    return Math.Round(value, 2);
                }
                return 0;
            }
        }

        [XmlIgnore]
        public string UserSellingPriceString
        {
            get
            {
                // A 0 from UserSellingPrice shows the localized free text, and this also covers a
                // missing Currency; otherwise the unrounded difference is formatted. For example,
                // Currency null with Price 10 gives the free text.
                if (UserSellingPrice == 0)
                {
                    return "store_free_price".Lookup();
                }
                return CurrencyHelper.PriceToString(Currency, (Price - PromoDiscount));
            }
        }

        [XmlIgnore]
        public double SellingPrice
        {
            get
            {
                // Unlike UserSellingPrice, this ignores Currency and is not rounded, so it can
                // differ from the displayed price: 9.999 here against 10 there.
                return Price - PromoDiscount;
            }
        }

        [XmlIgnore]
        private double Markup
        {
            get
            {
                return Math.Round((ListPrice - (Price - PromoDiscount)) / ListPrice, 2);
            }
        }

        public string Format { get; set; }

        [XmlIgnore]
        public Uri ImageUrl { get; set; }

        [XmlIgnore]
        public Uri SmallImageUrl { get; set; }

        /// <summary>
        /// The cover size starts at Large; the size and the cover are left out of XML, so a
        /// deserialized book loads its cover again on first read.
        /// </summary>
        [XmlIgnore]
        CoverSize _frontCoverSize = CoverSize.Large;
        [XmlIgnore]
        public CoverSize FrontCoverSize
        {
            get
            {
                return _frontCoverSize;
            }
            set
            {
                // Only a real change clears the cached cover and raises FrontCover, so the next
                // read loads the cover again at the new size (except for LibraryBook, whose getter
                // doesn't load).
                if (_frontCoverSize != value)
                {
                    _frontCoverSize = value;
                    _frontCover = null;
                    RaisePropertyChanged("FrontCover");
                }
            }
        }

        public void FrontCoverReset()
        {
            // Goes through the setter, so FrontCover is raised and the next read starts a fresh
            // load.
            this.FrontCover = null;
        }

        private Uri _frontCover;
        /// <summary>
        /// Nothing is loaded without an ISBN. A cover found locally is used at once. Otherwise a
        /// fetch is started, and its result is applied only if the file exists. A failed fetch
        /// leaves the web URL that FindCover gave as the cover, so reads start no further fetch.
        /// </summary>
        public void LoadFrontCover()
        {

            if (String.IsNullOrEmpty(this.Isbn) || this.Isbn == "empty")
            {
                return;
            }
            
            // The result is stored and announced before any fetch, so a binding already has an
            // image address while the download runs.
            _frontCover = ImageCoverAccessor.FindCover(this.Isbn, this.FrontCoverSize);
            RaisePropertyChanged("FrontCover");
            // FindCover gives the web URL when the cover is not cached yet: fetch it into the cache.
            if (_frontCover.IsFile)
            {
                return;
            }

            // The callback assigns through the FrontCover setter, not the field, so the FrontCover
            // change event fires again with the local file URI.
            ImageCoverAccessor.Access.GetImageCoverAsync(this, this.Isbn, this.FrontCoverSize, delegate(CoverImageResponse response)
            {
                FileInfo coverFile = new FileInfo(response.CoverImageLocalFilePath);
                if (coverFile.Exists)
                {
                    FrontCover = new Uri(response.CoverImageLocalFilePath);
                }
            });
        }

        /// <summary>
        /// Reads the field directly, so checking for a cover never starts a load the way reading
        /// FrontCover does.
        /// </summary>
        public bool IsFrontCoverNull
        {
            get { return _frontCover == null; }
        }

        /// <summary>
        /// Reading loads the cover lazily for every type except LibraryBook, whose cover stays null
        /// until LoadFrontCover or the setter runs. While a fetch is running the first read returns
        /// the cover's web address. The fetch's callback sets this property to the cached file and
        /// raises FrontCover so bindings read it again.
        /// </summary>
        [XmlIgnore]
        public Uri FrontCover
        {
            get
            {
                if (_frontCover == null && !(this is LibraryBook))
                {
                    LoadFrontCover();
                    return _frontCover;
                }
                return _frontCover;
            }
            set
            {
                _frontCover = value;
                RaisePropertyChanged("FrontCover");
            }
        }

        [XmlIgnore]
        public Uri FrontCoverDefault
        {
            get
            {
                // Always builds a new web URL from Isbn and FrontCoverSize and ignores any cached
                // file; a null Isbn is passed straight to GenerateCoverWebUrl.
                return new Uri(ImageCoverAccessor.GenerateCoverWebUrl(this.Isbn, FrontCoverSize));

            }
        }

        [XmlIgnore]
        public string OnlineCover { get; set; }

        /// <summary>
        /// Carries OnlineCover into XML under the element name OnlineCover, since the property
        /// itself is ignored.
        /// </summary>
        [XmlElement("OnlineCover")]
        public string _OnlineCover
        {
            get
            {
                if (OnlineCover != "")
                    return OnlineCover;
                return "";
            }

            set
            {
                OnlineCover = value;
            }
        }



        public string Keywords { get; set; }
        public string Author { get; set; }
        public string AuthorId { get; set; }
        public int Pages { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        public double? Depth { get; set; }

        public string Dimensions
        {
            get
            {
                // Shown only when all three measures exist, in the order width, depth, height, in
                // inches: Width 6, Height 9 and Depth 1 give 6" x 1" x 9". The numbers use the
                // current culture's ToString.
                if (Width != null && Height != null && Depth != null)
                    return String.Format("{0}\" x {1}\" x {2}\"", Width.Value.ToString(), Depth.Value.ToString(), Height.Value.ToString());
                else
                    return String.Empty;
            }
        }

        public string GoodreadsBookLink { get; set; }
        public string AgeGroup { get; set; }
        public string Language { get; set; }

        string _summary;
        public string Summary 
        {
            get { return _summary; }
            set
            {
                // A null value is ignored, so the previous summary stays; any other value is
                // stored decoded.
                if (value != null)
                {
                    
                    // The encoded superscript trademark markup is replaced before decoding, so it
                    // ends up as plain " (TM)" instead of decoded HTML tags.
                    value = value.Replace("&lt;sup&gt;&lt;font size=&quot;-2&quot;&gt;TM", " (TM)");
                    _summary = HttpUtility.HtmlDecode(value);
                }
            }
        }

        public string Publisher { get; set; }
        public BookSources Source { get; set; }

        public string IsFeatured { get; set; }

        public BookSourceType BookSourceType { get; set; }

        public bool PreviewAvailable { get; set; }

        public BookAudioType AudioType { get; set; }
        public bool ContainsVideo { get; set;}
        public bool Animated { get; set; }
        public bool AllowsTTS { get; set; }

        public string Copying { get; set; }
        public string Printing { get; set; }

        List<String> _subjects;
        public List<String> Subjects
        {
            get
            {
                // The list is created on first read and never replaced, so callers and
                // XmlSerializer add to the same list; there is no setter.
                if (_subjects == null)
                {
                    _subjects = new List<string>();
                }
                return _subjects;
            }
        }

        [XmlIgnore]
        public IEnumerable<Chapter> Chapters { get; set; }

        List<AlternateFormat> _alternateFormats;
        public List<AlternateFormat> AlternateFormats
        {
            get
            {
                return this._alternateFormats;
            }
            set
            {
                this._alternateFormats = value;
                // Only replacing the list raises AlternateFormats; adding to the current list does
                // not notify.
                RaisePropertyChanged("AlternateFormats");
            }
        }


        public List<Shelf> PopularShelves = new List<Shelf>();
        /// <summary>
        /// RelatedBooks holds further Book objects, so serialization walks into them as well.
        /// </summary>
        public List<Book> RelatedBooks = new List<Book>();
        public List<Book> AlternateFormatBooks { get; set; }
        public List<Author> Authors = new List<Author>();

        private string _BookType = "";

        private BookDataTypeCode _BookDataTypeCode;
        [XmlIgnore]
        public BookDataTypeCode BookDataTypeCode
        {
            get
            {
                // With no Format the last stored value is returned; this is the only case in which
                // the setter's value survives a read.
                if (string.IsNullOrEmpty(this.Format))
                    return _BookDataTypeCode;

                // Each read recomputes the code from Format and overwrites the stored value, and
                // the first match wins: "Paperback Digital Download" gives eBook. Matching is
                // case-sensitive. When BindingTypeCode is set, E maps to eBook, P to Hardcover and
                // anything else to Unknown, and the later checks from Board Book onward are
                // skipped, so Format "Board Book" with BindingTypeCode "X" gives Unknown.
                if (this.Format.Contains("Digital Download") || Format == "eBook")
                    _BookDataTypeCode = BookDataTypeCode.eBook;
                else if (this.Format.Contains("Paperback"))
                    _BookDataTypeCode = BookDataTypeCode.Paperback;
                else if (this.Format.Contains("Hardcover"))
                    _BookDataTypeCode = BookDataTypeCode.Hardcover;
                else if (this.Format.Contains("Compact Disc") || this.Format.Contains("MP3") || this.Format.Contains("DVD"))
                    _BookDataTypeCode = BookDataTypeCode.Audiobook;
                else if (!String.IsNullOrEmpty(this.BindingTypeCode))
                    if (this.BindingTypeCode == "E")
                        _BookDataTypeCode = BookDataTypeCode.eBook;
                    else if (this.BindingTypeCode == "P")
                        _BookDataTypeCode = BookDataTypeCode.Hardcover;
                    else
                        _BookDataTypeCode = BookDataTypeCode.Unknown;
                else if (this.Format.Contains("Board Book"))
                    _BookDataTypeCode = BookDataTypeCode.BoardBook;
                else if (this.Format.Contains("Mini"))
                    _BookDataTypeCode = BookDataTypeCode.Mini;
                else if (this.Format.Contains("Wall"))
                    _BookDataTypeCode = BookDataTypeCode.Wall;
                else if (this.Format.Contains("Reinforced"))
                    _BookDataTypeCode = BookDataTypeCode.Reinforced;
                else if (this.Format.Contains("Puzzle"))
                    _BookDataTypeCode = BookDataTypeCode.Puzzle;
                else if (this.Format.Contains("Toy"))
                    _BookDataTypeCode = BookDataTypeCode.Toy;
                else if (this.Format.Contains("Bath Book"))
                    _BookDataTypeCode = BookDataTypeCode.BathBook;
                else if (this.Format.Contains("Cards"))
                    _BookDataTypeCode = BookDataTypeCode.Cards;
                else if (this.Format.Contains("Booklet"))
                    _BookDataTypeCode = BookDataTypeCode.Booklet;
                else
                    _BookDataTypeCode = BookDataTypeCode.Unknown;

                return _BookDataTypeCode;
            }
            set
            {
                this._BookDataTypeCode = value;
            }
        }
        #endregion

    }
}
