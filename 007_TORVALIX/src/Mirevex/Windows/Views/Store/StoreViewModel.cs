/*
 * Store shell view model: it builds the four store tabs, routes tab selection through an
 * ApplicationNavigation whose Navigating event creates or reuses the tab views, and runs paged,
 * refinable book searches. Load must run before Initialize, because Load creates the tab list and
 * the navigation model that Initialize starts and selects from. A search sets _isSearching and
 * asks the store model for one page; the model's completion events then fill SearchResults and
 * SearchFacets. HideSearchResultsCommand clears the flag, so later completions are not loaded.
 * Search, loading and connection states are pushed as visual state names through
 * NotifyStateChanged, and Release removes the event subscriptions and clears the static Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Globalization;
using TORVALIX.MEF;
using TORVALIX.Models.Primitives;
using TORVALIX.Store.Data;
using TORVALIX.Store.Services;
using TORVALIX.Store.Services.Async;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Windows.Views.Shared;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Navigation;
using TORVALIX.Net;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    [Export]
    public class StoreViewModel : TORVALIX.Windows.Views.Store.StoreViewModel, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Visual state names chosen by InvalidateIsConnected.
        /// </summary>
        private const string INTERNET = "Internet";
        private const string NO_INTERNET = "NoInternet";

        /// <summary>
        /// Localization keys; Lookup turns them into display text, and Load upper-cases the tab
        /// titles.
        /// </summary>
        private const string NAV_STORE_HOME = "store_nav_home";
        private const string NAV_STORE_RECOMMENDATIONS = "store_nav_recommendations";
        private const string NAV_STORE_COLLECTIONS = "store_nav_collections";
        private const string NAV_STORE_CATEGORIES = "store_nav_categories";
        private const string SEARCH_STORE = "store_searching";
        private const string APP_STORE = "app_store";

        /// <summary>
        /// Pattern for facet indexes hidden from SearchFacets. Regex.IsMatch matches anywhere in
        /// the index, so any index containing one of the three tokens is dropped.
        /// </summary>
        private const string FACET_REGEX = "PRDTYPE|PRDLINE|PRDFORM";

        private IApplicationView _currentView;
        ObservableCollection<TabItem> _navigationItems;
        TabItem _selectedNavigationItem;

        /// <summary>
        /// Views whose Lifetime is Retained, keyed by view type, so that navigating to that type
        /// again reuses the same instance instead of constructing a new one.
        /// </summary>
        readonly Dictionary<Type, object> retainedControls = new Dictionary<Type, object>();
        private ApplicationNavigation _storeNavigationModel;

        [Import]
        public ApplicationModel ApplicationModelRef { get; set; }

        [Import]
        public IStoreModel StoreModelRef { get; set; }

        private ObservableCollection<StoreBookViewModel> _searchResults;
        private ObservableCollection<Facet> _searchFacets;
        private StoreSearchOptions _lastOption;

        private static StoreViewModel _instance;

        /// <summary>
        /// Page size sent with every search request, together with the page number.
        /// </summary>
        private const int DEFAULT_ITEMS_PER_PAGE = 48;

        /// <summary>
        /// Page number of the current query, counting from 1. A new search resets it to 1, and each
        /// More Results request advances it by one.
        /// </summary>
        private int page = 1;

        private Visibility moreResultsButtonVisibility = Visibility.Collapsed;

        /// <summary>
        /// True from the start of a search until HideSearchResultsCommand runs. While it is false,
        /// More Results, refining and result loading do nothing.
        /// </summary>
        private bool _isSearching;

        /// <summary>
        /// Captured once by SearchResultsLoadedCommand and used to move focus to the first result
        /// in accessible mode.
        /// </summary>
        private ListBox _searchResultsListBox;
        /// <summary>
        /// Resolved lazily through MefBootstrapper on first access and then cached; Release sets
        /// the cache back to null, so the next access resolves again.
        /// </summary>
        public static StoreViewModel Instance
        {
            get
            {
                return _instance ??
                       (_instance = MefBootstrapper.Resolve(typeof(StoreViewModel)) as StoreViewModel);
            }
        }

        /// <summary>
        /// Goes through SearchCommand, so an outside trigger takes the same path as the bound
        /// command.
        /// </summary>
        public override void InvokeSearch()
        {
            SearchCommand.Execute(null);
        }

        /// <summary>
        /// Visual state names passed to NotifyStateChanged: Starting for a first search, Waiting
        /// for a new search or refine while results are shown, Continuing for further pages, Active
        /// once results arrive, and Inactive when results are hidden.
        /// </summary>
        enum SearchStates
        {
            SearchActive,
            SearchStarting,
            SearchContinuing,
            SearchWaiting,
            SearchInactive
        }

        public StoreViewModel()
        {
            // Subscribed here rather than in Load; Release removes it.
            ConnectionHelper.IsConnectedChanged += OnIsConnectedChanged;
        }

        /// <summary>
        /// Null until Load creates it.
        /// </summary>
        public ApplicationNavigation Navigation
        {
            get { return _storeNavigationModel; }
        }

        /// <summary>
        /// The current application view
        /// </summary>
        public IApplicationView CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                NotifyPropertyChanged(() => CurrentView);
            }
        }

        /// <summary>
        /// Assigned in Load, so it is null before Load has run.
        /// </summary>
        public ICommand HideSearchResultsCommand { get; private set; }

        public ObservableCollection<TabItem> NavigationItems
        {
            get
            {
                return _navigationItems;
            }
            set
            {
                _navigationItems = value;
                NotifyPropertyChanged(() => NavigationItems);
            }
        }

        /// <summary>
        /// Rebuilt on every get. When the client location is not "US", the PhysicalBooks option is
        /// filtered out of the list.
        /// </summary>
        public List<StoreSearchOption> SearchOptions
        {
            get
            {
                if (Platform.Instance.MirevexServicesUrls.EnvironmentUrls.ClientDetails.ClientLocation != "US")
                {
                    return StoreSearchOption.SearchOptions.Where(so => so.SearchOption != StoreSearchOptions.PhysicalBooks).ToList();
                }

                return StoreSearchOption.SearchOptions;
            }
        }

        public StoreSearchOption SelectedSearchOption { get; set; }

        /// <summary>
        /// Set only by a new search and cleared by HideSearchResultsCommand; OnSearchCompleted
        /// compares incoming results against it.
        /// </summary>
        public string SearchQuery { get; private set; }

        public string SearchingText
        {
            get
            {
                // Inserts SearchQuery into the localized template; SearchAction raises the change
                // after each request.
                return string.Format(SEARCH_STORE.Lookup(), SearchQuery);
            }
        }

        /// <summary>
        /// Replacing the collection also refreshes IsResultsEmpty, which is derived from it.
        /// </summary>
        public ObservableCollection<StoreBookViewModel> SearchResults
        {
            get { return _searchResults; }
            set
            {
                _searchResults = value;
                NotifyPropertyChanged(() => SearchResults);
                NotifyPropertyChanged(() => IsResultsEmpty);
            }
        }

        public bool IsResultsEmpty
        {
            get
            {
                // True both for a null collection and for an empty one, for example before the
                // first search or right after a new search has cleared the results.
                return _searchResults == null || (_searchResults != null && _searchResults.Count == 0);
            }
        }

        public ObservableCollection<Facet> SearchFacets
        {
            get { return _searchFacets; }
            set
            {
                _searchFacets = value;
                NotifyPropertyChanged(() => SearchFacets);
            }
        }

        /// <summary>
        /// A new RelayCommand is made on each get; the parameter's text becomes the query, and the
        /// search starts again at page 1.
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        SearchAction(param.ToString(), false);
                    });
            }
        }

        /// <summary>
        /// Uses its parameter as the query for the next page, and does nothing unless a search is
        /// active.
        /// </summary>
        public ICommand MoreResultsCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        if (this._isSearching)
                        {
                            SearchAction(param.ToString(), true);
                        }
                    });
            }
        }

        /// <summary>
        /// A parameter that is not a Constraint arrives as null, and RefineSearchAction ignores it.
        /// </summary>
        public ICommand RefineSearchCommand
        {
            get
            {
                return new RelayCommand(
                    args =>
                    {
                        RefineSearchAction(args as Constraint);
                    });
            }
        }

        /// <summary>
        /// Opens the shopping cart in the dialog host, with a new plain object as its parameter.
        /// </summary>
        public ICommand ShoppingCartCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                        DialogViewModel.Instance.Navigate(new NavigationItem<ShoppingCartView>(new object())));
            }
        }

        /// <summary>
        /// Keeps the first ListBox it is given; later calls do not replace it.
        /// </summary>
        public ICommand SearchResultsLoadedCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    if (this._searchResultsListBox == null)
                    {
                        this._searchResultsListBox = p as ListBox;
                    }
                });
            }
        }

        /// <summary>
        /// Hides the results, then one second later returns keyboard focus to the selected tab.
        /// </summary>
        public ICommand EscapeSearchResultsCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // Close search results
                    HideSearchResultsCommand.Execute(null);
                    AnimationHelper.Delay(TimeSpan.FromMilliseconds(1000),
                                          delegate
                                          {
                                              SelectedNavigationItem.Focus();
                                          });
                });
            }
        }

        /// <summary>
        /// Formats the localized count template with the number of results loaded so far, or with 0
        /// when there is no collection; it is not the server's total.
        /// </summary>
        public string SearchResultsCount
        {
            get
            {
                if (SearchResults != null)
                {
                    return string.Format(
                        LocalizedStrings.Lookup("store_search_results"), SearchResults.Count);
                }

                return string.Format(
                    LocalizedStrings.Lookup("store_search_results"), 0);
            }
        }

        public bool IsAccessibleMode
        {
            get
            {
                return UserSettings.Instance.EnableAccessibleMode;
            }
        }

        /// <summary>
        /// Setting a tab navigates the store navigation model to that tab's item, then clears the
        /// item's Parameters, so later selections of the same tab load it without them.
        /// </summary>
        public TabItem SelectedNavigationItem
        {
            get { return _selectedNavigationItem; }
            set
            {
                _selectedNavigationItem = value;
                if (value != null)
                {
                    var navigationItem = _selectedNavigationItem.DataContext as INavigationItem;
                    if (navigationItem != null)
                    {
                        this._storeNavigationModel.Navigate(navigationItem);
                        navigationItem.Parameters = null;
                    }
                }
                NotifyPropertyChanged(() => SelectedNavigationItem);
            }
        }

        public ICommand NavigationItemClickedCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                });
            }
        }

        /// <summary>
        /// Set by LoadSearchResults, visible while more pages remain, and collapsed after free-book
        /// results.
        /// </summary>
        public Visibility MoreResultsButtonVisibility
        {
            get
            {
                return moreResultsButtonVisibility;
            }
            set
            {
                this.moreResultsButtonVisibility = value;
                NotifyPropertyChanged(() => this.MoreResultsButtonVisibility);
            }
        }

        /// <summary>
        /// Requires Load to have run first. It starts the navigation model and selects tab 0
        /// (Home), and selecting a tab is what triggers the first navigation through OnNavigating.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            _storeNavigationModel.Initialize();
            // Navigating is where views are created or reused and swapped in as CurrentView.
            _storeNavigationModel.Navigating += OnNavigating;

            ApplicationModelRef.Title = APP_STORE.Lookup();
            ApplicationModelRef.Subtitle = null;

            // Followed only until busy first turns off; see OnIsBusyChanged.
            ApplicationModelRef.IsBusyChanged += OnIsBusyChanged;

            // Sets the connection visual state once now; later changes arrive through
            // OnIsConnectedChanged.
            InvalidateIsConnected();

            SelectedNavigationItem = NavigationItems.ElementAt(0);

        }

        public override void Load(object parameters)
        {
			base.Load(parameters);
            // The first option is the default, so a search never runs without one.
            SelectedSearchOption = SelectedSearchOption ?? SearchOptions.First();

            // Tab order matters: Initialize selects index 0 (Home), and NavigateToAdContent
            // selects index 3 (Collections, backed by CatalogsView).
            NavigationItems = new ObservableCollection<TabItem>(new List<TabItem>
                                                                {
																	CreateTabItem(new NavigationItem<HomeView>(NAV_STORE_HOME.Lookup().ToUpperInvariant())),
																	CreateTabItem(new NavigationItem<RecommedationsView>(NAV_STORE_RECOMMENDATIONS.Lookup().ToUpperInvariant())),
																	CreateTabItem(new NavigationItem<CategoriesView>(NAV_STORE_CATEGORIES.Lookup().ToUpperInvariant())),
																	CreateTabItem(new NavigationItem<CatalogsView>(NAV_STORE_COLLECTIONS.Lookup().ToUpperInvariant()))
                                                                });

            // Does not clear SearchResults. It clears the query and _isSearching, so completions
            // still in flight are not loaded, and it switches the visual state to SearchInactive.
            HideSearchResultsCommand = new RelayCommand(
                    param =>
                    {
                        SearchQuery = null;
                        _isSearching = false;
                        NotifyPropertyChanged(() => SearchQuery);

                        NotifyStateChanged(SearchStates.SearchInactive);
                    });

            // Completion events of the async searches; results are loaded only while _isSearching
            // is true.
            StoreModelRef.SearchCompleted += OnSearchCompleted;
            StoreModelRef.RefineCompleted += OnRefineCompleted;
            StoreModelRef.FreeBookSearchComplete += OnFreeBookSearchComplete;

            NotifyStateChanged(LoadingStates.Loading);

            // Created here and started in Initialize.
            _storeNavigationModel = new ApplicationNavigation();

            // A Book passed as the first element of an object array opens its detail view in the
            // dialog host right away, with true as a second argument.
            if (parameters is object[])
            {
                var param = parameters as object[];
                if (param.Count() > 0)
                {
                    if (param[0] is Book)
                    {
                        DialogViewModel.Instance.Navigate(
                            new NavigationItem<BookDetailView>(new object[] { param[0] as Book, true }));
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a navigation item in a TabItem. Its DataContext is the item, which
        /// SelectedNavigationItem and StoreView's click handler read back, and its header is the
        /// item's title.
        /// </summary>
        private static TabItem CreateTabItem(INavigationItem navigationItem)
        {
            var tabItem = new TabItem
            {
                DataContext = navigationItem,
                Header = navigationItem.Title
            };
            // The title is the tab's header only: the tab's view loads without parameters.
            navigationItem.Parameters = null;

            // The application's WindowTabItem style is applied only when an application exists and
            // defines that resource; otherwise the default tab style stays.
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Resources.Contains("WindowTabItem"))
            {
                tabItem.Style = System.Windows.Application.Current.Resources["WindowTabItem"] as Style;
            }

            return tabItem;
        }

        /// <summary>
        /// Removes the subscriptions made by the constructor, Load and Initialize, clears the
        /// current view and the static Instance, and then releases the navigation model.
        /// </summary>
        public override void Release()
        {
            base.Release();

            ApplicationModelRef.IsBusyChanged -= OnIsBusyChanged;
            ConnectionHelper.IsConnectedChanged -= OnIsConnectedChanged;
            StoreModelRef.SearchCompleted -= OnSearchCompleted;
            StoreModelRef.RefineCompleted -= OnRefineCompleted;
            StoreModelRef.FreeBookSearchComplete -= OnFreeBookSearchComplete;

            this.CurrentView = null;
            _instance = null;
            _storeNavigationModel.Navigating -= OnNavigating;

            _storeNavigationModel.Release();
        }

        /// <summary>
        /// Runs for each navigation. It reuses a retained view of the target type or constructs a
        /// new one, obscures the previous view, loads the new one with the item's parameters,
        /// caches it if its Lifetime is Retained, and then reveals it and sets its initial focus.
        /// </summary>
        void OnNavigating(object sender, NavigationEventArgs args)
        {
            IApplicationView view;

            var previousView = CurrentView;
            if (retainedControls.ContainsKey(args.Item.Type))
            { // serve the retained view
                view = retainedControls[args.Item.Type] as IApplicationView;
            }
            else
            { // create a new view
                // Activator needs a public parameterless constructor. A type that is not both an
                // IApplicationView and a FrameworkElement makes the check below throw, because a
                // failed cast leaves view null.
                view = Activator.CreateInstance(args.Item.Type) as IApplicationView;

                if (!(view is FrameworkElement))
                    throw new Exception("Derived View classes must implement be derived from FrameworkElement");
            }

            // obscure the current view
            if (previousView != null)
                previousView.Obscure();

            // if the new view if valid, 
            if (view != null)
            {
                CurrentView = view;
                // Load runs before the view is cached or revealed. A Retained view is added to the
                // cache only if its type is not already a key.
                view.Load(args.Item.Parameters);

                // hold a reference to the view if retaining it
                if (view != null && view.Lifetime == ApplicationViewLifetime.Retained &&
                    !retainedControls.ContainsKey(args.Item.Type))
                    retainedControls.Add(args.Item.Type, view);

                // Reveal comes last. The cast to IFocusAware that follows requires every view to
                // implement it; otherwise an InvalidCastException is thrown.
                CurrentView.Reveal();
                ((IFocusAware)CurrentView).SetInitialFocus();
            }
        }

        /// <summary>
        /// Null ads are ignored, and target types other than "Category" and "ISBN" fall through
        /// with no action.
        /// </summary>
        public void NavigateToAdContent(Ad ad)
        {
            if (ad == null) return;

            switch (ad.TargetType)
            {
                case "Category":

                    // Built before the tab selection below, so it holds the ad and the tab that
                    // was selected before. Selecting the Collections tab first navigates there
                    // without parameters; the explicit Navigate then delivers the ad to
                    // CatalogsView.
                    var navigationItem =
                        new NavigationItem<CatalogsView>(new object[] {ad, this.SelectedNavigationItem});

                    //Select the Collections tab
                    SelectedNavigationItem = NavigationItems.ElementAt(3);

                    //Navigate to the view.
                    this._storeNavigationModel.Navigate(navigationItem);
                    
                    break;
                // ISBN ads are written to the console and then rejected with an exception.
                case "ISBN":
                    Console.WriteLine("Navigating to ISBN " + ad.TargetValue);
                    throw new Exception("Ads pointing to ISBNs aren't currently supported");
            }

        }

        /// <summary>
        /// Shared by new searches and More Results. A new search stores the query, resets page to 1
        /// and empties the existing results and facets. A More request keeps them and asks for the
        /// next page. Example: a new search followed by two More clicks requests pages 1, 2 and 3,
        /// each with 48 items per page.
        /// </summary>
        private void SearchAction(string query, bool isSearchingMore)
        {
            lock (typeof(StoreViewModel))
            {
                this._isSearching = true;
            }
            
            NotifyPropertyChanged(() => SelectedSearchOption);
                        
            if (isSearchingMore)
            {
                page++;
                NotifyStateChanged(SearchStates.SearchContinuing);
            }
            else
            {
                this.SearchQuery = query;
                NotifyPropertyChanged(() => SearchQuery);
                page = 1;
                // If results are already showing (state SearchActive), the new query uses the
                // Waiting state; otherwise it uses Starting.
                NotifyStateChanged(CurrentState == SearchStates.SearchActive.ToString() ? SearchStates.SearchWaiting : SearchStates.SearchStarting);

                if (SearchResults != null)
                {
                    SearchResults.Clear();
                }

                if (SearchFacets != null)
                {
                    SearchFacets.Clear();
                }
            }
                      
            var itemsPerPage = DEFAULT_ITEMS_PER_PAGE;

            // Each option maps to one SearchAsync variant; any option outside these four throws
            // NotImplementedException.
            switch (SelectedSearchOption.SearchOption)
            {
                case StoreSearchOptions.Books:
                    StoreModelRef.SearchAsync(query, itemsPerPage, page);
                    break;
                case StoreSearchOptions.EBooks:
                    StoreModelRef.SearchAsync(query, itemsPerPage, page, BookSearchType.eBooksOnly);
                    break;
                case StoreSearchOptions.PhysicalBooks:
                    StoreModelRef.SearchAsync(query, itemsPerPage, page, BookSearchType.myAxisOnly);
                    break;
                case StoreSearchOptions.FreeBooks:
                    StoreModelRef.SearchAsync(query, itemsPerPage, page, BookSearchType.myFreeBooksOnly);
                    break;
                default:
                    throw new NotImplementedException();
            }

            this._lastOption = SelectedSearchOption.SearchOption;

            NotifyPropertyChanged(() => SearchingText);
        }

        /// <summary>
        /// Results are used only when they belong to the current SearchQuery. For example, if "cat"
        /// is still pending when "dog" is searched, the "cat" results are dropped.
        /// </summary>
        private void OnSearchCompleted(object sender, SearchCompletedEventArgs e)
        {
            if (e.Query == SearchQuery)
            {
                this.LoadSearchResults(e);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke waits until the clear has run on the UI thread, so the load that
        /// follows starts from an empty list.
        /// </summary>
        private void OnRefineCompleted(object sender, SearchCompletedEventArgs e)
        {
            // Cleared before the refined results are set, not after them.
            Dispatcher.Invoke(new Action(() => SearchResults.Clear()));

            this.LoadSearchResults(e);

        }

        /// <summary>
        /// Refining needs an active search and a non-null constraint; the refined results come back
        /// through RefineCompleted to OnRefineCompleted.
        /// </summary>
        private void RefineSearchAction(Constraint constraint)
        {
            if (this._isSearching)
            {
                if (constraint == null)
                {
                    return;
                }

                StoreModelRef.Refine(constraint);

                NotifyStateChanged(CurrentState == SearchStates.SearchActive.ToString() ? SearchStates.SearchWaiting : SearchStates.SearchStarting);
            }
        }

        /// <summary>
        /// Ignored when no search is active or the book list is null. Books that are part of an
        /// ebooks search, or on a page above 0, are appended on the UI thread; otherwise they
        /// replace the results. Example: page 0 that is not part of an ebooks search replaces,
        /// while page 2 appends.
        /// </summary>
        void OnFreeBookSearchComplete(object sender, FreeBookEventArgs e)
        {
            if (!this._isSearching || e.FreeBooks == null)
            {
                return;
            }

            if (e.IsPartOfEbooksSearchResults || e.Page > 0)
            {
                // Created before appending, so the dispatcher delegate always has a collection to
                // add to.
                if (SearchResults == null)
                {
                    SearchResults = new ObservableCollection<StoreBookViewModel>();
                }

                Dispatcher.Invoke((Action)delegate
                                         {
                                             foreach (FreeBook book in e.FreeBooks)
                                             {
                                                 SearchResults.Add(new StoreBookViewModel(book));
                                             }
                                         });
            }
            else
            {
                SearchResults =
                 new ObservableCollection<StoreBookViewModel>(e.FreeBooks.Select(book => new StoreBookViewModel(book)));
            }

            // Free-book results never show the More Results button.
            MoreResultsButtonVisibility = Visibility.Collapsed;
            // Appended books change neither property by themselves.
            NotifyPropertyChanged(() => IsResultsEmpty);
            NotifyPropertyChanged(() => SearchResultsCount);

            NotifyStateChanged(SearchStates.SearchActive);
        }

        /// <summary>
        /// Common loader for search and refine completions, skipped when no search is active. An
        /// error still moves the state to SearchActive, and loading then goes on with whatever
        /// Books holds.
        /// </summary>
        private void LoadSearchResults(SearchCompletedEventArgs e)
        {
            if (!this._isSearching)
            {
                return;
            }

            if (e.Error != null)
            {
                NotifyStateChanged(SearchStates.SearchActive);
            }

            if (e.Books != null)
            {
                // Page 1 replaces the whole list. Each book of a later page is appended through
                // its own BeginInvoke, so those items appear after this method returns.
                if (e.CurrentPage == 1)
                {
                    SearchResults =
                        new ObservableCollection<StoreBookViewModel>(e.Books.Select(book => new StoreBookViewModel(book)));
                }
                else
                {
                    e.Books.ForEach(
                                 (StoreBook b) =>
                                 {
                                     Dispatcher.BeginInvoke(new Action(() => SearchResults.Add(new StoreBookViewModel(b))));
                                 });
                }

                // Facets are replaced, not merged, by each response's list minus the filtered
                // indexes; for example, an index of PRDTYPE is dropped while the other indexes
                // stay.
                if (e.FacetList != null && e.FacetList.Facets != null)
                {
                    SearchFacets =
                        new ObservableCollection<Facet>(
                            e.FacetList.Facets.Where(f => !Regex.IsMatch(f.FacetIndex, FACET_REGEX)));
                }

                // Example: with TotalPages 3 and CurrentPage 2 the button shows; at CurrentPage 3
                // of 3 it is hidden.
                MoreResultsButtonVisibility = e.TotalPages > e.CurrentPage ? Visibility.Visible : Visibility.Collapsed;
            }

            NotifyStateChanged(SearchStates.SearchActive);

            // The count refresh and the focus handling are queued through
            // Execute.EndOfMessageLoop. In accessible mode, focus moves one second later to the
            // first result's container, provided the list box was captured.
            Execute.EndOfMessageLoop(() =>
            {
                NotifyPropertyChanged(() => SearchResultsCount);

                if (UserSettings.Instance.EnableAccessibleMode)
                {
                    AnimationHelper.Delay(TimeSpan.FromMilliseconds(1000), delegate
                        {
                            // MoveCurrentToFirst returns false for an empty list, and then nothing
                            // is focused.
                            if (_searchResultsListBox != null && _searchResultsListBox.Items.MoveCurrentToFirst())
                            {
                                _searchResultsListBox.Focus();
                                var listBoxItem = (_searchResultsListBox.ItemContainerGenerator.ContainerFromItem(_searchResultsListBox.Items.CurrentItem) as ListBoxItem);

                                if (listBoxItem != null)
                                {
                                    listBoxItem.Focus();
                                }
                            }
                        });
                }
            });
        }

        /// <summary>
        /// Shows Loading while busy. The first time busy turns off, it shows Ready and
        /// unsubscribes, so later busy changes no longer affect the state.
        /// </summary>
        private void OnIsBusyChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            if (e.NewValue)
            {
                NotifyStateChanged(LoadingStates.Loading);
            }
            else
            {
                ApplicationModelRef.IsBusyChanged -= OnIsBusyChanged;
                NotifyStateChanged(LoadingStates.Ready);
            }
        }

        private void OnIsConnectedChanged(object sender, EventArgs e)
        {
            InvalidateIsConnected();
        }

        /// <summary>
        /// A configured services proxy counts as online even when no connection is detected.
        /// </summary>
        private void InvalidateIsConnected()
        {
            NotifyStateChanged(ConnectionHelper.IsConnected || Platform.Instance.MirevexServicesUrls.UseMirevexServicesProxy ? INTERNET : NO_INTERNET);
        }

        public void OnImportsSatisfied()
        {

        }
    }
}
