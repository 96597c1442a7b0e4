namespace TORVALIX.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    using TORVALIX.Configuration;
    using TORVALIX.Data;
    using TORVALIX.Globalization;
    using TORVALIX.MEF;
    using TORVALIX.Models.Primitives;
    using TORVALIX.Security;
    using TORVALIX.Store.Data;
    using TORVALIX.Store.Services;
    using TORVALIX.Store.Services.Async;
    using TORVALIX.Store.Services.CatalogBrowse;
    using TORVALIX.Store.Services.DTO;

    /// <summary>
    /// The store hub: loads the home content after sign-in and joins the store pages to the browse,
    /// search, book data, recommendation and gateway services.
    /// </summary>
    [Export(typeof(IStoreModel))]
    public class StoreModel : ViewModel, IStoreModel
    {
        #region Fields

        /// <summary>
        /// Resolved lazily through MEF on first access.
        /// </summary>
        private static IStoreModel _Instance = null;

        private static readonly XmlSerializer _adsSerializer = new XmlSerializer(typeof(List<Ad>), new XmlRootAttribute("ArrayOfAd") { Namespace = "" });
        private static readonly XmlSerializer _browseBookSerializer = new XmlSerializer(typeof(BrowseBook), new XmlRootAttribute("Book") { Namespace = "" });
        private static readonly XmlSerializer _facetSerializer = new XmlSerializer(typeof(Facet), new XmlRootAttribute("Facet") { Namespace = "" });

        private readonly StoreClient _storeClient = new StoreClient();
        private readonly CatalogBrowseServiceClient _catalogClient = new CatalogBrowseServiceClient();
        private readonly BookRecommender _recommender = new BookRecommender(null);
        private readonly GutenbergFreeBookService _freeBookService = new GutenbergFreeBookService();
        private readonly DralaLixStoreAsync _gateway = new DralaLixStoreAsync();

        private List<Category> _categories = new List<Category>();
        private List<Ad> _ads;
        private IList<Country> _countries;
        private string _lastQuery;
        private int _lastPageSize;
        private BookSearchType _lastSearchType;
        private int _catalogPageSize = 1;
        private SynchronizationContext _freeBookContext;
        private SynchronizationContext _recommendationsContext;

        #endregion

        #region Events

        public event EventHandler HomeContentRetrieved;
        public event EventHandler LoadBooksForCategoryStarted;
        public event EventHandler SpecialCollectionsChanged;
        public event EventHandler<GetAdsCompletedEventArgs> GetAdsCompleted;
        public event EventHandler<SearchCompletedEventArgs> SearchCompleted;
        public event EventHandler<SearchCompletedEventArgs> RefineCompleted;
        public event EventHandler<FreeBookEventArgs> FreeBookSearchComplete;
        public event EventHandler<GetSubCategoriesCompletedEventArgs> GetSubCategoriesCompleted;
        public event EventHandler<GetBooksByCategoryCompletedEventArgs> GetBooksByCategoryCompleted;
        public event EventHandler<GetBooksByCategoryCompletedEventArgs> GetCatalogCompleted;
        public event EventHandler<GetRecommendationsCompletedEventArgs> GetRecommendationsComplete;
        public event EventHandler<ValidateCouponCompletedEventArgs> ValidateCouponCompleted;
        public event BookDetailsRetrievedHandler BookDetailsRetrieved;
        public event EventHandler<AsyncCompletedEventArgs> AddBookToCartCompleted;
        public event EventHandler<AsyncCompletedEventArgs> RemoveBookFromCartCompleted;
        public event EventHandler<AsyncCompletedEventArgs> ChangeBookCountCompleted;
        public event EventHandler<AsyncCompletedEventArgs> RetrieveShoppingCartCompleted;
        public event EventHandler<AsyncCompletedEventArgs> UpdateShippingInfoCompleted;
        public event EventHandler<AsyncCompletedEventArgs> CheckoutExCompleted;

        #endregion

        #region Constructors

        public StoreModel()
        {
            SpecialCollections = new SpecialCollections();

            _storeClient.GetCategoriesCompleted = OnGetCategoriesCompleted;
            _storeClient.GetSubcategoriesCompleted = OnGetSubcategoriesCompleted;
            _storeClient.GetBooksInCategoryCompleted = OnGetBooksInCategoryCompleted;
            _recommender.GetRecommendationsComplete += OnGetRecommendationsComplete;
            _freeBookService.SearchAsyncComplete += OnFreeBookSearchComplete;

            AuthenticationModel.Current.LoginCompleted += OnLoginCompleted;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The store of the application.
        /// </summary>
        public static IStoreModel Instance
        {
            get
            {
                if (_Instance == null)
                    _Instance = (IStoreModel)MefBootstrapper.Resolve(typeof(IStoreModel));

                return _Instance;
            }
        }

        /// <summary>Gets the books of the what's-new catalog.</summary>
        public IEnumerable<Book> FeaturedBooks { get; private set; }

        /// <summary>Gets the featured categories (catalogs) with their first books.</summary>
        public IEnumerable<KeyValuePair<Catalog, IEnumerable<Book>>> FeaturedCategoriesToContent { get; private set; }

        /// <summary>Gets the ads.</summary>
        public IEnumerable<Ad> Ads
        {
            get { return _ads; }
        }

        /// <summary>Gets the top categories.</summary>
        public IEnumerable<Category> Categories
        {
            get { return _categories; }
        }

        /// <summary>Gets the special collections.</summary>
        public SpecialCollections SpecialCollections { get; private set; }

        /// <summary>Gets the cart as last read.</summary>
        public ShoppingCart CurrentShoppingCart { get; private set; }

        /// <summary>Gets or sets the card in use.</summary>
        public ICreditCard CreditCard { get; set; }

        /// <summary>Gets whether the stored card has been read.</summary>
        public bool HasCreditCardSynced { get; private set; }

        /// <summary>Gets the countries of the store; read on first use.</summary>
        public IList<Country> Countries
        {
            get
            {
                if (_countries == null)
                {
                    var reply = _gateway.GetCountries();
                    if (new BtsResponse(reply).IsOk)
                        _countries = TORVALIX.Data.Countries.FromXElements(reply);
                }
                return _countries;
            }
        }

        /// <summary>Gets the states of the country last asked for.</summary>
        public IList<CountryState> States { get; private set; }

        #endregion

        #region Home content

        void OnLoginCompleted(object sender, LoginEventArgs e)
        {
            if (e != null && e.Success)
            {
                var context = AsyncOperationManager.SynchronizationContext;
                ThreadPool.QueueUserWorkItem(state => LoadHomeContent(context));
            }
        }

        /// <summary>
        /// Loads the store currency, the categories, the home catalogs, the collections, the ads
        /// and the cart; their events are raised through <paramref name="context"/>.
        /// </summary>
        private void LoadHomeContent(SynchronizationContext context)
        {
            LoadStoreCurrency();
            _storeClient.GetCategoriesAsync();

            var whatsNew = _catalogClient.GetCatalogs("WHATSNEW");
            if (whatsNew != null && whatsNew.Count > 0)
            {
                FeaturedBooks = GetCatalogBooks(whatsNew[0].CatalogId, 0);
            }

            var featured = new Dictionary<Catalog, IEnumerable<Book>>();
            foreach (var info in (_catalogClient.GetCatalogs("FEATURED") ?? new List<CatalogInfo>()).Take(3))
            {
                featured.Add(ToCatalog(info), GetCatalogBooks(info.CatalogId, 0) ?? new List<Book>());
            }
            FeaturedCategoriesToContent = featured;

            var collections = new SpecialCollections();
            foreach (var info in _catalogClient.GetCatalogs("COLLECTIONS") ?? new List<CatalogInfo>())
            {
                var catalog = ToCatalog(info);
                var books = GetCatalogBooks(info.CatalogId, 0) ?? new List<Book>();
                catalog.FeaturedBook = books.FirstOrDefault();
                collections.Collections.Add(new SpecialCollection { Catalog = catalog, Collection = books });
            }
            collections.FeaturedCollection = collections.Collections.FirstOrDefault();
            SpecialCollections = collections;

            Post(context, () =>
            {
                Raise(HomeContentRetrieved);
                Raise(SpecialCollectionsChanged);
            });

            LoadAds(context);
            Post(context, RetrieveShoppingCart);
        }

        /// <summary>
        /// Reads a page of a catalog; the catalog service's page size is the largest page it has
        /// sent.
        /// </summary>
        private List<Book> GetCatalogBooks(string catalogId, int page)
        {
            var books = _catalogClient.GetCatalogBooks(catalogId, page);
            _catalogPageSize = Math.Max(_catalogPageSize, books == null ? 0 : books.Count);
            return books;
        }

        private static Catalog ToCatalog(CatalogInfo info)
        {
            return new Catalog { Id = info.CatalogId, Title = info.Title, Summary = info.Description, Image = info.ImageUrl, CurrentPage = 0 };
        }

        /// <summary>
        /// Sets the store currency (StoreInfo.svc/Currency) that prices are shown in.
        /// </summary>
        private void LoadStoreCurrency()
        {
            var url = Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetStoreInfoCurrencyUrl(Platform.Instance.StoreID);
            var reply = Download(url);
            if (reply != null && !string.IsNullOrWhiteSpace(reply.Root.Value))
            {
                var code = reply.Root.Value.Trim().ToUpper();
                CurrencyHelper.CurrentStoreCurrencyCode = code;
                UserSettings.Instance.ActualCurrency = code;
            }
        }

        private void LoadAds(SynchronizationContext context)
        {
            var url = Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetAdServiceGetAdsUrl(Platform.Instance.StoreID);
            var reply = Download(url);
            Exception error = null;
            try
            {
                _ads = reply == null ? new List<Ad>() : (List<Ad>)_adsSerializer.Deserialize(reply.CreateReader());
                foreach (var ad in _ads.Where(a => a.TargetType == "Category"))
                {
                    // A Category ad's TargetValue is the catalog that the ad opens.
                    ad.Category = new Category(ad.TargetValue, ad.Title);
                }
            }
            catch (Exception ex)
            {
                error = ex;
                _ads = new List<Ad>();
            }
            var args = new GetAdsCompletedEventArgs(_ads, error, false, null);
            Post(context, () =>
            {
                if (GetAdsCompleted != null)
                    GetAdsCompleted(this, args);
            });
        }

        #endregion

        #region Categories and catalogs

        void OnGetCategoriesCompleted(object sender, GetCategoriesEvent e)
        {
            _categories = ToCategories(e.Categories);
        }

        void OnGetSubcategoriesCompleted(object sender, GetCategoriesEvent e)
        {
            if (GetSubCategoriesCompleted != null)
                GetSubCategoriesCompleted(this, new GetSubCategoriesCompletedEventArgs(ToCategories(e.Categories), null));
        }

        void OnGetBooksInCategoryCompleted(object sender, GetBooksInCategoryEvent e)
        {
            if (GetBooksByCategoryCompleted != null)
                GetBooksByCategoryCompleted(this, new GetBooksByCategoryCompletedEventArgs(e.Books)
                {
                    CategoryId = e.CategoryId,
                    PageSize = e.PageSize,
                    CurrentPage = e.Page
                });
        }

        private static List<Category> ToCategories(IEnumerable<BrowseCategory> categories)
        {
            return (categories ?? new List<BrowseCategory>())
                .Select(c => new Category(c.Id.ToString(), c.Title) { PublisherKey = c.PublisherKey })
                .ToList();
        }

        public void GetBooksInCategoryAsync(Category category, int pageSize, int page, int timeout)
        {
            Raise(LoadBooksForCategoryStarted);
            _storeClient.GetBooksInCategoryAsync(int.Parse(category.Id), category.PublisherKey ?? category.Title, pageSize, page);
        }

        public void GetSubCategoriesAsync(Category category, int timeout)
        {
            _storeClient.GetSubcategoriesAsync(int.Parse(category.Id));
        }

        public void Cancel()
        {
            _storeClient.Cancel();
        }

        public void GetCatalog(string catalogId)
        {
            GetCatalog(catalogId, 0);
        }

        public void GetCatalog(string catalogId, int page)
        {
            var context = AsyncOperationManager.SynchronizationContext;
            ThreadPool.QueueUserWorkItem(state =>
            {
                var books = GetCatalogBooks(catalogId, page);
                var args = new GetBooksByCategoryCompletedEventArgs(books ?? new List<Book>(),
                        books == null ? new WebException("store_unexpected_error".Lookup()) : null, false, null)
                    {
                        CategoryId = catalogId,
                        CurrentPage = page,
                        // A page shorter than a full page ends the catalog.
                        PageSize = _catalogPageSize
                    };
                Post(context, () =>
                {
                    if (GetCatalogCompleted != null)
                        GetCatalogCompleted(this, args);
                });
            });
        }

        #endregion

        #region Search

        public void SearchAsync(string query, int pageSize, int page)
        {
            SearchAsync(query, pageSize, page, BookSearchType.All);
        }

        public void SearchAsync(string query, int pageSize, int page, BookSearchType searchType)
        {
            _lastQuery = query;
            _lastPageSize = pageSize;
            _lastSearchType = searchType;

            var context = AsyncOperationManager.SynchronizationContext;
            if (searchType == BookSearchType.myFreeBooksOnly)
            {
                _freeBookContext = context;
                _freeBookService.SearchAsync(query, pageSize, page);
                return;
            }

            ThreadPool.QueueUserWorkItem(state =>
            {
                var args = Search(Uri.EscapeDataString(query ?? ""), query, pageSize, page, searchType);
                Post(context, () =>
                {
                    if (SearchCompleted != null)
                        SearchCompleted(this, args);
                });
            });
        }

        public void Refine(Constraint constraint)
        {
            var query = _lastQuery;
            var context = AsyncOperationManager.SynchronizationContext;
            ThreadPool.QueueUserWorkItem(state =>
            {
                var args = Search(Uri.EscapeDataString(query ?? "") + "&refine=" + Uri.EscapeDataString(constraint.FacetIndex + ":" + constraint.Value),
                    query, _lastPageSize, 0, _lastSearchType);
                Post(context, () =>
                {
                    if (RefineCompleted != null)
                        RefineCompleted(this, args);
                });
            });
        }

        /// <summary>
        /// Runs a search (Search.svc) and reads its books, paging and facets.
        /// </summary>
        private static SearchCompletedEventArgs Search(string escapedQuery, string query, int pageSize, int page, BookSearchType searchType)
        {
            var url = Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetSearchUrl(Platform.Instance.StoreID, escapedQuery, pageSize, page, searchType.ToString());
            var reply = Download(url);
            if (reply == null)
                return new SearchCompletedEventArgs(new WebException("store_unexpected_error".Lookup()), false, null) { Query = query };

            var root = reply.Root;
            var books = root.Descendants("Book")
                .Select(e => CatalogBrowseServiceClient.ToBook<StoreBook>((BrowseBook)_browseBookSerializer.Deserialize(e.CreateReader())))
                .ToList();
            var facets = root.Descendants("Facet").Select(e => (Facet)_facetSerializer.Deserialize(e.CreateReader())).ToList();
            return new SearchCompletedEventArgs(books, new FacetList { Facets = facets })
            {
                Query = query,
                TotalResults = (int?)root.Element("TotalResults") ?? books.Count,
                CurrentPage = (int?)root.Element("CurrentPage") ?? page,
                TotalPages = (int?)root.Element("TotalPages") ?? 1
            };
        }

        void OnFreeBookSearchComplete(object sender, FreeBookEventArgs e)
        {
            Post(_freeBookContext, () =>
            {
                if (FreeBookSearchComplete != null)
                    FreeBookSearchComplete(this, e);
            });
        }

        #endregion

        #region Book details and recommendations

        public void LoadBookDetailsAsync(Book book)
        {
            // The client raises nothing for a book that is already loaded.
            if (book.IsMajorsLoaded || book.IsContentCafeLoaded)
            {
                RaiseBookDetails(book);
                return;
            }

            var context = AsyncOperationManager.SynchronizationContext;
            var client = new BookDataServiceClient();
            client.Completed += (sender, e) => Post(context, () => RaiseBookDetails(e.Book ?? book));
            client.LoadFromBookDataServiceAsync(book);
        }

        private void RaiseBookDetails(Book book)
        {
            if (BookDetailsRetrieved != null)
                BookDetailsRetrieved(this, new BookDetailsEventArgs(book));
        }

        public void GetRecommendationsAsync(List<Book> books, int timeout)
        {
            _recommendationsContext = AsyncOperationManager.SynchronizationContext;
            _recommender.GetRecommendationsAsync(books);
        }

        void OnGetRecommendationsComplete(object sender, GetRecommendationsCompletedEventArgs e)
        {
            Post(_recommendationsContext, () =>
            {
                if (GetRecommendationsComplete != null)
                    GetRecommendationsComplete(this, e);
            });
        }

        #endregion

        #region Cart

        /// <summary>
        /// Reads the cart.
        /// </summary>
        private void RetrieveShoppingCart()
        {
            RunCartOperation(() => _gateway.DisplayCart(), null, RetrieveShoppingCartCompleted);
        }

        public void AddBookToCart(Book book)
        {
            RunCartOperation(() => _gateway.AddToCart(book.Isbn, book.ProductTSN, 1), book, AddBookToCartCompleted);
        }

        public void RemoveBookFromCart(Book book)
        {
            RunCartOperation(() => _gateway.RemoveFromCart(book.Isbn), book, RemoveBookFromCartCompleted);
        }

        public void ChangeBookCount(Book book, short count)
        {
            RunCartOperation(() => _gateway.UpdateCartQuantity(book.Isbn, count), book, ChangeBookCountCompleted);
        }

        public void CheckoutEx()
        {
            RunCartOperation(() => _gateway.Checkout(), null, CheckoutExCompleted);
        }

        /// <summary>
        /// Runs a gateway call off the calling thread, keeps the cart it answers with, and raises
        /// the completion with the gateway's errors on the calling thread.
        /// </summary>
        private void RunCartOperation(Func<XDocument> call, Book book, EventHandler<AsyncCompletedEventArgs> completed)
        {
            var context = AsyncOperationManager.SynchronizationContext;
            ThreadPool.QueueUserWorkItem(state =>
            {
                var reply = call();
                var response = new BtsResponse(reply);
                var outputData = reply == null ? null : reply.Descendants("OutputData").FirstOrDefault();
                if (response.IsOk && outputData != null && outputData.Element("CartOutput") != null)
                {
                    CurrentShoppingCart = ShoppingCart.FromXElement(outputData);
                }
                var args = new AsyncCompletedEventArgs(response.IsOk ? null : new Exception(response.ErrorMessage), false, book);
                Post(context, () =>
                {
                    if (completed != null)
                        completed(this, args);
                });
            });
        }

        #endregion

        #region Payment, shipping and coupons

        public bool UpdateStoredCreditCardInfo()
        {
            var card = CreditCard as CreditCard;
            if (card == null)
                return false;
            return new BtsUpdatePaymentInfoResponse(_gateway.UpdatePaymentInfo(card)).IsOk;
        }

        public bool ClearCreditCard()
        {
            var ok = new BtsResponse(_gateway.ClearPaymentInfo()).IsOk;
            if (ok)
                CreditCard = null;
            return ok;
        }

        public ICreditCard GetStoredCreditCardInfo()
        {
            var reply = _gateway.GetPaymentInfo();
            var response = new BtsGetPaymentInfoResponse(reply);
            if (response.IsOk)
            {
                CreditCard = new CreditCard(reply);
                HasCreditCardSynced = true;
            }
            else if (response.NoAccountOnFile())
            {
                CreditCard = null;
                HasCreditCardSynced = true;
            }
            return response.IsOk ? CreditCard : null;
        }

        public void GetStates(string countryCode)
        {
            var reply = _gateway.GetStates(countryCode);
            States = (new BtsResponse(reply).IsOk ? CountryStates.FromXElements(reply, countryCode) : null) ?? new List<CountryState>();
        }

        public void UpdateShippingInfo(string name, string address1, string address2, string city, string stateCode, string zip, string phone, string shipMethod, string countryCode)
        {
            var context = AsyncOperationManager.SynchronizationContext;
            ThreadPool.QueueUserWorkItem(state =>
            {
                var response = new BtsResponse(_gateway.UpdateShippingInfo(name, address1, address2, city, stateCode, zip, phone, shipMethod, countryCode));
                Post(context, () =>
                {
                    if (UpdateShippingInfoCompleted != null)
                        UpdateShippingInfoCompleted(this, new AsyncCompletedEventArgs(response.IsOk ? null : new Exception(response.ErrorMessage), false, null));
                });
            });
        }

        public void ValidateCoupon(ICreditCard card, string code, string[] productTsns)
        {
            var context = AsyncOperationManager.SynchronizationContext;
            ThreadPool.QueueUserWorkItem(state =>
            {
                var reply = _gateway.ValidateCoupon(code, productTsns);
                // Errors only when the gateway gave some: the pages take any Errors as a refusal.
                var errors = DralaLixStoreAsync.CreateArgs(reply).Errors;
                var args = new ValidateCouponCompletedEventArgs { Errors = errors != null && errors.Error.Count > 0 ? errors : null };
                if (reply == null)
                {
                    args.Exception = new WebException(DralaLixStoreAsync.GetLastErrorMsg());
                }
                else
                {
                    var coupon = reply.Descendants("Coupon").FirstOrDefault();
                    if (coupon != null)
                    {
                        args.PromoSavings = (double?)coupon.Element("PromoSavings") ?? 0;
                        args.CartTotal = (double?)coupon.Element("CartTotal") ?? 0;
                    }
                }
                Post(context, () =>
                {
                    if (ValidateCouponCompleted != null)
                        ValidateCouponCompleted(this, args);
                });
            });
        }

        #endregion

        #region Purchase

        public ValidationRequest ValidatePurchase(ICreditCard card, Book book)
        {
            return new ValidationRequest(new BtsBuyNowResponse(_gateway.BuyNow(book, null, true)), book);
        }

        public PurchaseRequest Purchase(ICreditCard card, Book book, string promoCode)
        {
            return new PurchaseRequest(new BtsBuyNowResponse(_gateway.BuyNow(book, promoCode, false)), book);
        }

        public PurchaseRequest Preview(Book book)
        {
            return new PurchaseRequest(new BtsBuyNowResponse(_gateway.Preview(book)), book);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Raises on the thread that asked (through its synchronization context: the dispatcher for
        /// the pages), where the web clients raise their completions too.
        /// </summary>
        private static void Post(SynchronizationContext context, Action raise)
        {
            (context ?? AsyncOperationManager.SynchronizationContext).Post(state => raise(), null);
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Downloads an XML reply, or null when the service cannot be read.
        /// </summary>
        private static XDocument Download(string url)
        {
            try
            {
                using (var client = new MirevexWebClient { Timeout = 10000 })
                {
                    return XDocument.Parse(client.DownloadString(new Uri(url)));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override void Release()
        {
            base.Release();
            AuthenticationModel.Current.LoginCompleted -= OnLoginCompleted;
        }

        #endregion
    }
}
