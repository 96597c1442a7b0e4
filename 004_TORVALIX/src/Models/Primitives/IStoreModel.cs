using System;
using System.Collections.Generic;
using System.ComponentModel;
using TORVALIX.Data;
using TORVALIX.Store.Data;
using TORVALIX.Store.Services;
using TORVALIX.Store.Services.Async;
using TORVALIX.Store.Services.DTO;

namespace TORVALIX.Models.Primitives
{
    /// <summary>
    /// The store: home content, browsing, search, book details, recommendations, the cart,
    /// payment, shipping and purchases.
    /// </summary>
    public interface IStoreModel
    {
        #region Events

        /// <summary>Occurs when the featured books, featured categories and collections are loaded.</summary>
        event EventHandler HomeContentRetrieved;

        /// <summary>Occurs when a category's books start loading.</summary>
        event EventHandler LoadBooksForCategoryStarted;

        /// <summary>Occurs when the special collections change.</summary>
        event EventHandler SpecialCollectionsChanged;

        /// <summary>Occurs when the ads are loaded.</summary>
        event EventHandler<GetAdsCompletedEventArgs> GetAdsCompleted;

        /// <summary>Occurs when a search ends.</summary>
        event EventHandler<SearchCompletedEventArgs> SearchCompleted;

        /// <summary>Occurs when a refined search ends.</summary>
        event EventHandler<SearchCompletedEventArgs> RefineCompleted;

        /// <summary>Occurs when a free-book search ends.</summary>
        event EventHandler<FreeBookEventArgs> FreeBookSearchComplete;

        /// <summary>Occurs when the sub-categories of a category are loaded.</summary>
        event EventHandler<GetSubCategoriesCompletedEventArgs> GetSubCategoriesCompleted;

        /// <summary>Occurs when a page of a category's books is loaded.</summary>
        event EventHandler<GetBooksByCategoryCompletedEventArgs> GetBooksByCategoryCompleted;

        /// <summary>Occurs when a page of a catalog's books is loaded.</summary>
        event EventHandler<GetBooksByCategoryCompletedEventArgs> GetCatalogCompleted;

        /// <summary>Occurs when the recommendations are loaded.</summary>
        event EventHandler<GetRecommendationsCompletedEventArgs> GetRecommendationsComplete;

        /// <summary>Occurs when a coupon is checked.</summary>
        event EventHandler<ValidateCouponCompletedEventArgs> ValidateCouponCompleted;

        /// <summary>Occurs when a book's details are loaded, or at once when they already are.</summary>
        event BookDetailsRetrievedHandler BookDetailsRetrieved;

        /// <summary>Occurs when a book is added to the cart.</summary>
        event EventHandler<AsyncCompletedEventArgs> AddBookToCartCompleted;

        /// <summary>Occurs when a book is removed from the cart.</summary>
        event EventHandler<AsyncCompletedEventArgs> RemoveBookFromCartCompleted;

        /// <summary>Occurs when the quantity of a book of the cart changes.</summary>
        event EventHandler<AsyncCompletedEventArgs> ChangeBookCountCompleted;

        /// <summary>Occurs when the cart is read.</summary>
        event EventHandler<AsyncCompletedEventArgs> RetrieveShoppingCartCompleted;

        /// <summary>Occurs when the shipping information is stored.</summary>
        event EventHandler<AsyncCompletedEventArgs> UpdateShippingInfoCompleted;

        /// <summary>Occurs when a checkout ends.</summary>
        event EventHandler<AsyncCompletedEventArgs> CheckoutExCompleted;

        #endregion

        #region Properties

        /// <summary>Gets the featured books of the home page.</summary>
        IEnumerable<Book> FeaturedBooks { get; }

        /// <summary>Gets the featured categories of the home page with their books.</summary>
        IEnumerable<KeyValuePair<Catalog, IEnumerable<Book>>> FeaturedCategoriesToContent { get; }

        /// <summary>Gets the ads.</summary>
        IEnumerable<Ad> Ads { get; }

        /// <summary>Gets the top categories.</summary>
        IEnumerable<Category> Categories { get; }

        /// <summary>Gets the special collections.</summary>
        SpecialCollections SpecialCollections { get; }

        /// <summary>Gets the cart as last read.</summary>
        ShoppingCart CurrentShoppingCart { get; }

        /// <summary>Gets or sets the card in use.</summary>
        ICreditCard CreditCard { get; set; }

        /// <summary>Gets whether the stored card has been read from the store.</summary>
        bool HasCreditCardSynced { get; }

        /// <summary>Gets the countries of the store.</summary>
        IList<Country> Countries { get; }

        /// <summary>Gets the states of the country last asked for.</summary>
        IList<CountryState> States { get; }

        #endregion

        #region Browse and search

        /// <summary>Searches all products.</summary>
        void SearchAsync(string query, int pageSize, int page);

        /// <summary>Searches products of one kind.</summary>
        void SearchAsync(string query, int pageSize, int page, BookSearchType searchType);

        /// <summary>Runs the last search again narrowed by a facet's constraint.</summary>
        void Refine(Constraint constraint);

        /// <summary>Loads a page of a category's books.</summary>
        void GetBooksInCategoryAsync(Category category, int pageSize, int page, int timeout);

        /// <summary>Loads the sub-categories of a category.</summary>
        void GetSubCategoriesAsync(Category category, int timeout);

        /// <summary>Cancels the loading of a category's books.</summary>
        void Cancel();

        /// <summary>Loads the first page of a catalog's books.</summary>
        void GetCatalog(string catalogId);

        /// <summary>Loads a page of a catalog's books.</summary>
        void GetCatalog(string catalogId, int page);

        /// <summary>Loads a book's details.</summary>
        void LoadBookDetailsAsync(Book book);

        /// <summary>Loads recommendations for the given books.</summary>
        void GetRecommendationsAsync(List<Book> books, int timeout);

        #endregion

        #region Cart, payment and purchase

        /// <summary>Adds a book to the cart.</summary>
        void AddBookToCart(Book book);

        /// <summary>Removes a book from the cart.</summary>
        void RemoveBookFromCart(Book book);

        /// <summary>Sets the quantity of a book of the cart.</summary>
        void ChangeBookCount(Book book, short count);

        /// <summary>Orders the cart.</summary>
        void CheckoutEx();

        /// <summary>Stores <see cref="CreditCard"/> in the store; true when the store took it.</summary>
        bool UpdateStoredCreditCardInfo();

        /// <summary>Removes the stored card; true when the store removed it.</summary>
        bool ClearCreditCard();

        /// <summary>Reads the stored card, or null when none is on file.</summary>
        ICreditCard GetStoredCreditCardInfo();

        /// <summary>Checks that a book can be bought with a card.</summary>
        ValidationRequest ValidatePurchase(ICreditCard card, Book book);

        /// <summary>Buys a book.</summary>
        PurchaseRequest Purchase(ICreditCard card, Book book, string promoCode);

        /// <summary>Orders a book's preview.</summary>
        PurchaseRequest Preview(Book book);

        /// <summary>Loads the states of a country into <see cref="States"/>.</summary>
        void GetStates(string countryCode);

        /// <summary>Stores the shipping information.</summary>
        void UpdateShippingInfo(string name, string address1, string address2, string city, string stateCode, string zip, string phone, string shipMethod, string countryCode);

        /// <summary>Prices products with a coupon code.</summary>
        void ValidateCoupon(ICreditCard card, string code, string[] productTsns);

        #endregion
    }
}
