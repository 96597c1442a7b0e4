/*
 * Drives a store screen where the user picks a category, optionally a subcategory, and browses its
 * books one page at a time. Choosing a category clears the book list, marks the application busy,
 * and asks the store model for the first page of books and for the subcategories. Results come
 * back through store model events, which are hooked up as soon as StoreModelRef is injected and
 * removed in Release. GetBooksByCategoryCompleted accepts only results for the current category,
 * adds books it has not already shown, shows or hides the more-results button and advances the
 * page counter. NextPageCommand asks for the next page, and a flag blocks a second request while
 * one is still pending.
 */
namespace TORVALIX.Mirevex.Windows.Views.Store
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using TORVALIX.Data;
    using TORVALIX.Models.Primitives;
    using TORVALIX.Store.Data;
    using TORVALIX.Store.Services;
    using TORVALIX.Windows.Views;

    [Export(typeof(CategoriesViewModel))]
    public class CategoriesViewModel : ApplicationViewModel
    {
        /// <summary>
        /// Page size passed to every GetBooksInCategoryAsync call; _resultsPage sets which page is
        /// requested.
        /// </summary>
        private const int _booksPerPage = 48;
        private StoreBookHoverView _bookHoverView;
        private System.Collections.ObjectModel.ObservableCollection<StoreBookViewModel> _categoryBooks;
        private Category _selectedCategory;
        private int _resultsPage;
        private object _loadParameters;
        private bool _isLoading;
        private IStoreModel _storeModelRef;
        /// <summary>
        /// Set by NextPageCommand and cleared by GetBooksByCategoryCompleted on both of its paths,
        /// so only one next-page request is pending at a time.
        /// </summary>
        private bool _isExecutingGetBooksInCategoryAsync;
        private Category _selectedSubcategory;

        private StoreBookHoverView BookHoverView
        {
            get { return _bookHoverView; }
            set { _bookHoverView = value; }
        }

        [Import]
        public ApplicationModel ApplicationModelRef { get; set; }

        [Import]
        public IStoreModel StoreModelRef
        {
            get { return _storeModelRef; }
            // Subscribing inside the setter wires the handlers when the import is injected;
            // Release removes the same five handlers.
            set { _storeModelRef = value; SubscribeToStoreModelEvents(); }
        }

        public Ad Ad { get; set; }

        public ICommand NavigateToAdContentCommand
        {
            // Builds a new Ad from the clicked one, copying Title into Name, and navigates through
            // the shared StoreViewModel instance.
            get { return new RelayCommand(param => { Ad ad = param as Ad; StoreViewModel.Instance.NavigateToAdContent(new Ad() { Name = ad.Title, Description = ad.Description, TargetType = ad.TargetType, TargetValue = ad.TargetValue }); }); }
        }

        public ICommand CategoriesGotFocusCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        // Only fills an empty selection, taking the alphabetically first category;
                        // with no categories FirstOrDefault gives null and the setter returns at
                        // once because the value is unchanged.
                        if (SelectedCategory == null)
                        {
                            SelectedCategory = Categories.FirstOrDefault();
                        }
                    });
            }
        }

        // We offer to a public accessor for the property instead of the storeModel since the instance of Categories is
        // being recreated (new) when it would be refreshed in the storeModel, whereas this accesses the instance in the storeModel. Except the Sorting
        // throws off the databinding to the Categories property of the storeModel.
        public List<Category> Categories
        {
            get
            {
                // Each read builds a new sorted copy, ascending by Title through
                // CompareCategories; for example "History", "Art" come back as "Art", "History".
                List<Category> categories = StoreModelRef.Categories.ToList();
                categories.Sort(CompareCategories);
                return categories;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<StoreBookViewModel> CategoryBooks
        {
            get { return _categoryBooks; }
            set { _categoryBooks = value; NotifyPropertyChanged(() => CategoryBooks); }
        }

        /// <summary>
        /// More than one is required because GetSubCategoriesCompleted always puts the parent
        /// category at index 0, so a list holding only the parent has no real subcategories.
        /// </summary>
        public bool HasSubcategories { get { return Subcategories != null && Subcategories.Count > 1; } }

        public bool IsCategoryNotSelected { get { return SelectedCategory == null; } }

        /// <summary>
        /// Also false while a load is busy, so the empty state is not shown while the first page is
        /// still loading.
        /// </summary>
        public bool IsCategoryEmpty { get { return IsCategoryNotSelected == false && IsBusy == false && (CategoryBooks == null || CategoryBooks.Count == 0); } }

        public Visibility MoreResultsButtonVisibility { get { return _moreResultsButtonVisibility; } set { _moreResultsButtonVisibility = value; NotifyPropertyChanged(() => MoreResultsButtonVisibility); } }

        public ICommand NextPageCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                        {
                            // Presses that arrive while a request is pending are ignored.
                            if (_isExecutingGetBooksInCategoryAsync)
                            {
                                return;
                            }

                            _isExecutingGetBooksInCategoryAsync = true;
                            Category currentCategory = null;
                            // A selected subcategory takes priority over the category, the same
                            // rule GetBooksByCategoryCompleted applies with ??.
                            if (SelectedSubcategory != null)
                            {
                                currentCategory = SelectedSubcategory;
                            }
                            else
                            {
                                currentCategory = SelectedCategory;
                            }

                            // _resultsPage is advanced only after an accepted page, so after page
                            // 0 completes this requests page 1.
                            StoreModelRef.GetBooksInCategoryAsync(currentCategory, _booksPerPage, _resultsPage, 10000);
                            NotifyStateChanged("LoadingMore", true);
                        });
            }
        }

        public string Title
        {
            get { return SelectedCategory == null ? String.Empty : SelectedCategory.Title; }
        }

        public Category SelectedCategory
        {
            get { return _selectedCategory; }
            set
            {
                // Setting the same value again does nothing, which avoids repeating the load and
                // the notifications.
                if (_selectedCategory == value)
                {
                    return;
                }

                // Cancel any existing search before starting a new one.
                if (ApplicationModelRef.IsBusy)
                {
                    StoreModelRef.Cancel();
                }

                // Reset before the request so a new category always starts from page 0.
                _resultsPage = 0; // reset page
                _selectedCategory = value;

                if (_selectedCategory != null)
                {
                    if (CategoryBooks == null)
                    {
                        CategoryBooks = new System.Collections.ObjectModel.ObservableCollection<StoreBookViewModel>();
                    }
                    else
                    {
                        // Clearing keeps the same collection instance bound to the view; the
                        // subcategory setter replaces the collection instead.
                        CategoryBooks.Clear();
                    }

                    // Marked busy before the requests start; GetBooksByCategoryCompleted sets it
                    // back to false.
                    ApplicationModelRef.IsBusy = true;
                    StoreModelRef.GetBooksInCategoryAsync(_selectedCategory, _booksPerPage, _resultsPage, 10000);
                    NotifyStateChanged(LoadingStates.Initial, true);
                    StoreModelRef.GetSubCategoriesAsync(_selectedCategory, 10000);
                    // The new value is null, so the subcategory setter only resets the page and
                    // raises notifications without starting another load.
                    SelectedSubcategory = null;

                    // The SelectedCategory may be a different instance of Category from the instances at StoreMode.StoreCategories so we get the instance
                    // that the Combobox relies on through the Categories proeprty getter.
                    if (Categories.SingleOrDefault(category => category.Id == SelectedCategory.Id) != null)
                    {
                        NotifyPropertyChanged(() => SelectedCategory);
                    }

                    // Stays hidden until the completion handler decides from NoMoreBooks whether
                    // more pages exist.
                    MoreResultsButtonVisibility = Visibility.Collapsed;
                }

                // These notifications also run when the selection is cleared to null, so the title
                // and flags bound in the view update.
                NotifyPropertyChanged(() => IsCategoryNotSelected);
                NotifyPropertyChanged(() => Title);
                NotifyPropertyChanged(() => HasSubcategories);
                NotifyPropertyChanged(() => IsBusy);
                NotifyPropertyChanged(() => IsCategoryEmpty);
            }
        }

        public Category SelectedSubcategory
        {
            get { return _selectedSubcategory; }
            set
            {
                if (_selectedSubcategory == value)
                {
                    return;
                }

                _resultsPage = 0;
                _selectedSubcategory = value;
                if (_selectedSubcategory != null)
                {
                    // Assigning a new collection raises the CategoryBooks change notification
                    // through its setter.
                    CategoryBooks = new System.Collections.ObjectModel.ObservableCollection<StoreBookViewModel>();
                    StoreModelRef.GetBooksInCategoryAsync(_selectedSubcategory, _booksPerPage, _resultsPage, 10000);
                    NotifyStateChanged(LoadingStates.Initial, true);
                    ApplicationModelRef.IsBusy = true;
                    NotifyPropertyChanged(() => IsBusy);
                    MoreResultsButtonVisibility = Visibility.Collapsed;
                }

                NotifyPropertyChanged(() => SelectedSubcategory);
                NotifyPropertyChanged(() => IsCategoryEmpty);
            }
        }

        public SafeObservableCollection<Category> Subcategories { get; private set; }

        public bool IsBusy { get { return ApplicationModelRef.IsBusy; } }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Release()
        {
            base.Release();

            // Removes exactly the handlers added in SubscribeToStoreModelEvents.
            StoreModelRef.LoadBooksForCategoryStarted -= LoadBooksForCategoryStarted;
            StoreModelRef.GetSubCategoriesCompleted -= GetSubCategoriesCompleted;
            StoreModelRef.GetBooksByCategoryCompleted -= GetBooksByCategoryCompleted;
            StoreModelRef.RefineCompleted -= this.RefineCompleted;
            StoreModelRef.GetAdsCompleted -= OnGetAdsCompleted;
        }

        public override void OnObscure()
        {
            base.OnObscure();
            // Hides any open book hover when this view is covered by another.
            BookHoverUtility.HideBookHover<StoreBookHoverView>(true);
        }

        public void SubscribeToStoreModelEvents()
        {
            StoreModelRef.LoadBooksForCategoryStarted += LoadBooksForCategoryStarted;
            StoreModelRef.GetSubCategoriesCompleted += GetSubCategoriesCompleted;
            StoreModelRef.GetBooksByCategoryCompleted += GetBooksByCategoryCompleted;
            StoreModelRef.RefineCompleted += this.RefineCompleted;
            StoreModelRef.GetAdsCompleted += OnGetAdsCompleted;
        }

        public override void Load(object parameters)
        {
            base.Load(parameters);
            _loadParameters = parameters;
            // Only an object array whose first element is an Ad selects a category. The ad's
            // TargetValue is tried as a category id, and ad.Category is the fallback when nothing
            // matches.
            if (parameters != null && parameters is Object[] && (parameters as Object[])[0] is Ad)
            {
                Ad ad = (parameters as Object[])[0] as Ad;
                SetSelectedCategory(ad.TargetValue);
                if (SelectedCategory == null)
                {
                    SelectedCategory = ad.Category;
                }
            }
        }

        public void SetSelectedCategory(string categoryId)
        {
            // Gives null when no id matches, and SingleOrDefault throws InvalidOperationException
            // if two categories share the id.
            SelectedCategory = Categories.SingleOrDefault(category => category.Id == categoryId);
        }

        void LoadBooksForCategoryStarted(object sender, EventArgs e)
        {
        }

        void GetBooksByCategoryCompleted(object sender, TORVALIX.Store.Services.GetBooksByCategoryCompletedEventArgs e)
        {
            // A response for any category other than the current one is dropped, for example a
            // late page after the user has switched. The guard flag is released, but the page
            // counter is not advanced.
            Category currentCategory = SelectedSubcategory ?? SelectedCategory;
            if (currentCategory != null && !string.Equals(e.CategoryId, currentCategory.Id))
            {
                _isExecutingGetBooksInCategoryAsync = false;
                return;
            }

            foreach (var book in e.Books)
            {
                AddBookToCategory(e.CategoryId, book);
            }

            // The button is shown only when the response says more books remain.
            MoreResultsButtonVisibility = e.NoMoreBooks == false ? Visibility.Visible : Visibility.Collapsed;
            ApplicationModelRef.IsBusy = false;
            NotifyPropertyChanged(() => IsBusy);
            NotifyStateChanged(LoadingStates.Completed, true);
            NotifyPropertyChanged(() => IsCategoryEmpty);

            // Incremented only for accepted pages, so the next NextPageCommand requests the page
            // after this one.
            _resultsPage++;
            _isExecutingGetBooksInCategoryAsync = false;
        }

        void AddBookToCategory(string categoryId, TORVALIX.Data.Book book)
        {
            bool isSelectedCategory = false;

            // Decides whether a book belongs by parsing the selected Id as an integer and
            // comparing it with QueryingCategoryId; for example Id "42" matches 42. When Load
            // received parameters and no subcategory is selected, every book is accepted.
            if (SelectedSubcategory != null)
            {
                isSelectedCategory = int.Parse(SelectedSubcategory.Id) == book.QueryingCategoryId;
            }
            else if (_loadParameters == null)
            {
                isSelectedCategory = int.Parse(SelectedCategory.Id) == book.QueryingCategoryId;
            }
            else
            {
                isSelectedCategory = true;
            }

            // Books are deduplicated by Isbn with a linear scan of the books already listed.
            if (isSelectedCategory && CategoryBooks.Count(b => b.Book.Isbn == book.Isbn) < 1)
            {
                CategoryBooks.Add(new StoreBookViewModel(book));
            }
        }

        void GetSubCategoriesCompleted(object sender, TORVALIX.Store.Services.GetSubCategoriesCompletedEventArgs e)
        {
            // A null result becomes an empty list, so the parent is still inserted and the list
            // then holds only the parent.
            var subcategories = e.Subcategories ?? new List<Category>();
            // The parent goes first so users can return to the whole category from the subcategory
            // list.
            subcategories.Insert(0, SelectedCategory);
            Subcategories = new SafeObservableCollection<Category>(subcategories);
            NotifyPropertyChanged(() => Subcategories);
            NotifyPropertyChanged(() => HasSubcategories);
        }

        void OnGetAdsCompleted(object sender, GetAdsCompletedEventArgs e)
        {
            // The random index runs from 0 to Count - 1. The notification is raised even with no
            // ads, and Ad then keeps its previous value.
            if (e.Ads != null && e.Ads.Count > 0)
            {
                // Pick an ad at random
                Random random = new Random(Environment.TickCount);
                int num = random.Next(0, e.Ads.Count);
                this.Ad = e.Ads.ElementAt(num);
            }
            NotifyPropertyChanged(() => Ad);
        }

        void RefineCompleted(object sender, SearchCompletedEventArgs e)
        {
        }

        static int CompareCategories(Category a, Category b)
        {
            // Orders categories by Title using the culture-aware string.CompareTo.
            return a.Title.CompareTo(b.Title);
        }

        /// <summary>
        /// Starts collapsed, so the button stays hidden until a first page completes with more
        /// books remaining.
        /// </summary>
        private Visibility _moreResultsButtonVisibility = Visibility.Collapsed;
    }
}
