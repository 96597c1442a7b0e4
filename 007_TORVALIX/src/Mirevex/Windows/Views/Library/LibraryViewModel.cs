/*
 * Keeps a WPF library view in step with the book collection in LibraryModel.Instance. It does this
 * by wrapping a list of LibraryBookViewModel items in a CollectionViewSource, whose view is
 * filtered by search text and book source and sorted by the saved LibrarySort. A private cache
 * list holds every view model this class creates. Batch additions, and the first reveal after a
 * logout, replace the displayed list with the whole cache in one step, while a single new book is
 * appended directly. The constructor and Initialize subscribe to settings, model, connection and
 * logout events, and Release removes all of them, so the two calls must be paired. Search typing
 * is held back by a one-second DispatcherTimer before the filter runs again, and the recent list
 * is built from the cache as up to ten local books with the latest access first.
 */
using TORVALIX.Collections;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Models;
using TORVALIX.Net;
using TORVALIX.Windows;
using TORVALIX.Windows.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace TORVALIX.Mirevex.Windows.Views.Library
{

    public class LibraryViewModel : ApplicationViewModel
    {
        /// <summary>
        /// Starts true, so the first OnReveal builds view models from the model's books.
        /// OnLogoutCompleted sets it again, so the next reveal rebuilds from scratch instead of
        /// keeping the old view models.
        /// </summary>
        private bool _didLogOut = true;
        /// <summary>
        /// The displayed collection, bound as Books.Source. BookViewModels creates it lazily, and
        /// OnReveal replaces it after a logout, rebinding Books.Source to the new instance.
        /// </summary>
        private OptimizedObservableCollection<LibraryBookViewModel> _bookViewModels;
        /// <summary>
        /// Holds every view model created by an add. Batch adds refill the display with the whole
        /// list, so a removed book must also leave this list or it reappears. OnRefreshing swaps in
        /// an empty list.
        /// </summary>
        private List<LibraryBookViewModel> _bookViewModelsCache = new List<LibraryBookViewModel>();
        /// <summary>
        /// Holds at most ten local books, rebuilt by AddRecentBooks and reordered by
        /// OnAutomaticDownloadStarted, which puts a newly downloading book first.
        /// </summary>
        private SafeObservableCollection<LibraryBookViewModel> _recentReads = new SafeObservableCollection<LibraryBookViewModel>();
        private LibraryBookViewModel _selectedBookViewModel;

        private LibraryLayout _layout;
        private LibraryFilter _filter;
        private string _filterString;
        /// <summary>
        /// Created on the first accepted FilterString change and started again on each later one.
        /// OnFilterTimerTick stops it, so each run applies the filter once.
        /// </summary>
        private DispatcherTimer _filterTimer;

        public int BookCount
        {
            // Counts every book in the model, not the filtered view, so it can be larger than
            // FilteredCount.
            get { return LibraryModel.Instance.Books.Count; }
        }

        /// <summary>
        /// The current scale for thumbnails being displayed in the library.
        /// </summary>
        public double BookScale
        {
            get { return UserSettings.Instance.LibraryScaling; }
            set
            {
                // No equality check here, so every assignment writes the setting and raises the
                // change, even when the value is the same.
                UserSettings.Instance.LibraryScaling = value;
                NotifyPropertyChanged(() => BookScale);
            }
        }
        /// <summary>
        /// Whether or not animation is enabled for thumbnails in the library.
        /// </summary>
        public bool IsAnimationEnabled
        {
            get { return UserSettings.Instance.EnableAnimation; }
        }

        /// <summary>
        /// Command to switch to the list layout of the library.
        /// </summary>
        public ICommand SwitchToListLayoutCommand
        {
            get
            {
                // Each read builds a new RelayCommand. The private Layout setter saves the chosen
                // layout in UserSettings.
                return new RelayCommand(
                    x => Layout = LibraryLayout.List);
            }
        }

        /// <summary>
        /// Command to switch to the thumbnail layout of the library.
        /// </summary>
        public ICommand SwitchToThumbnailLayoutCommand
        {
            get
            {
                return new RelayCommand(
                    x => Layout = LibraryLayout.Thumbnails);
            }
        }

        /// <summary>
        /// Its View carries the FilterItem predicate and the sort descriptions set by the SortBy
        /// methods, and the view is rebuilt whenever Source is replaced.
        /// </summary>
        public CollectionViewSource Books
        {
            get;
            private set;
        }

        public OptimizedObservableCollection<LibraryBookViewModel> BookViewModels
        {
            get
            {
                if (_bookViewModels == null)
                {
                    _bookViewModels = new OptimizedObservableCollection<LibraryBookViewModel>();
                }

                return _bookViewModels;
            }
        }

        public Point WindowCenterWithOffset
        {
            get
            {
                System.Windows.Application app = System.Windows.Application.Current;

                if (app != null && app.MainWindow != null)
                {
                    // Offset to approximate the center of the book.
                    return new Point(app.MainWindow.ActualWidth / 2.0 - 50.0, app.MainWindow.ActualHeight / 2.0);
                }

                return new Point();
            }
        }

        public SafeObservableCollection<LibraryBookViewModel> RecentBooks
        {
            get
            {
                // Each read replaces _recentReads with a new collection and refills it, so every
                // binding that reads again gets a fresh instance. Handlers that change
                // _recentReads affect only the latest one.
                _recentReads = new SafeObservableCollection<LibraryBookViewModel>();
                AddRecentBooks();
                return _recentReads;
            }
        }

        public LibraryLayout Layout
        {
            get
            {
                return _layout;
            }
            private set
            {
                // Only a real change is saved and announced, so assigning the same layout twice
                // writes nothing.
                if (_layout != value)
                {
                    _layout = value;
                    UserSettings.Instance.LibraryLayout = value;
                    this.NotifyPropertyChanged(() => Layout);
                }
            }
        }

        public LibraryFilter Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                if (_filter != value)
                {
                    // The field is set before RefreshView, because FilterByBookSource reads Filter
                    // while the view re-runs its predicate.
                    _filter = value;
                    RefreshView();
                    this.NotifyPropertyChanged(() => Filter);
                }
            }
        }

        public LibrarySort SortingMethod
        {
            get
            {
                return UserSettings.Instance.LibrarySorting;
            }
            set
            {
                // The new sort is applied to the view straight away, and the same value is
                // ignored.
                if (UserSettings.Instance.LibrarySorting != value)
                {
                    UserSettings.Instance.LibrarySorting = value;
                    Sort(value);
                    this.NotifyPropertyChanged(() => SortingMethod);
                }
            }
        }

        /// <summary>
        /// This is the text we will use to search the library.
        /// </summary>
        public string FilterString
        {
            get
            {
                return _filterString;
            }
            set
            {

                // Only accepted text (changed, and not the placeholder lookup) starts the timer.
                // Continued typing therefore yields one filter pass after the pause, not one per
                // key.
                if (_filterString != value && value != LocalStringExtension.Lookup("main_header_tt_search_library"))
                {
                    //we don't want to filter with the header text.
                    _filterString = value;

                    if (_filterTimer == null)
                    {
                        _filterTimer = new DispatcherTimer();
                        _filterTimer.Interval = TimeSpan.FromSeconds(1.0D);
                        _filterTimer.Tick += new EventHandler(this.OnFilterTimerTick);
                    }

                    _filterTimer.Start();

                    this.NotifyPropertyChanged(() => FilterString);
                }
            }
        }
        /// <summary>
        /// Track if we are currently searching the library. 
        /// Does not complete if the user continues to enter search criteria.
        /// </summary>
        private void OnFilterTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes the tick one-shot. The predicate is then reassigned and
            // refreshed so FilterItem sees the latest FilterString.
            _filterTimer.Stop();
            Books.View.Filter = FilterItem;
            RefreshView();
        }

        /// <summary>
        /// Filtered count.
        /// </summary>
        public int FilteredCount
        {
            get
            {
                int counter = 0;

                // Enumerating the view counts only items that pass both filters. It walks the
                // whole view on every read.
                foreach (object o in this.Books.View)
                {
                    counter++;
                }

                return counter;
            }
        }

        /// <summary>
        /// Whether the results returned by filter are empty.
        /// </summary>
        public bool IsResultsEmpty
        {
            get
            {
                // Raised by RefreshView, so it re-reads FilteredCount after each filter pass.
                return this.FilteredCount == 0;
            }
        }

        /// <summary>
        /// The currently selected book in the library.
        /// </summary>
        public LibraryBookViewModel SelectedBookViewModel
        {
            get { return _selectedBookViewModel; }
            // The setter raises no change, so OnAutomaticDownloadStarted raises
            // SelectedBookViewModel itself after assigning.
            set { _selectedBookViewModel = value; }
        }

        /// <summary>
        /// Whether or not the accessible mode is on.
        /// </summary>
        public bool IsAccessibleMode
        {
            get { return UserSettings.Instance.EnableAccessibleMode; }
        }

        public LibraryViewModel()
        {
            // Source must be set before View is used, since the view is created from the source
            // collection.
            this.Books = new CollectionViewSource();
            this.Books.Source = this.BookViewModels;
            this.Books.View.Filter = FilterItem;

            // The saved layout is shown, and accessible mode forces the list layout from the start.
            _layout = UserSettings.Instance.LibraryLayout;
            // Goes through the Layout setter, so in accessible mode the list layout is also saved
            // to UserSettings.
            SwitchToListLayoutInAccessibleMode();

            UserSettings.Instance.PropertyChanged +=
                new PropertyChangedEventHandler(this.OnSettingsPropertyChanged);
            AuthenticationModel.Current.LogoutCompleted += OnLogoutCompleted;
            // Sets the starting Filter from the HideBooksNotOnThisComputer setting through the
            // Filter setter.
            InvalidateHideBooksNotOnThisComputer();
        }

        /// <summary>
        /// Model and connection handlers are attached here, not in the constructor, so they exist
        /// only between Initialize and Release.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            NotifyPropertyChanged(() => WindowCenterWithOffset);
            // Signals a refreshing state when the view model is initialised.
            NotifyStateChanged(LoadingStates.Refreshing);

            // Hook up to these events in order to keep the library in sync.
            LibraryModel.Instance.Books.CollectionChanged += OnBooksCollectionChanged;
            LibraryModel.Instance.LocalBooksLoaded += OnLocalBooksLoaded;
            LibraryModel.Instance.ArchivedBooksLoaded += OnArchivedBooksLoaded;
            LibraryModel.Instance.Refreshing += OnRefreshing;

            ConnectionHelper.IsConnectedChanged += ConnectionHelper_IsConnectedChanged;
        }

        private void ConnectionHelper_IsConnectedChanged(object sender, EventArgs e)
        {
            // Submit credentials for login when Connection becomes Online; signed out (no
            // credentials held) there is nothing to submit.
            if (ConnectionHelper.IsConnected && AuthenticationModel.Current.HasCredentials)
            {
                ((UserSettings)AuthenticationModel.Current.CurrentUser).Username = UiState.Instance.Username;
                ((UserSettings)AuthenticationModel.Current.CurrentUser).Password = UiState.Instance.Password;
                ((UserSettings)AuthenticationModel.Current.CurrentUser).LibraryId = UiState.Instance.LibraryId;

                try
                {
                    // Trying to log back in with cached creds.
                    AuthenticationModel.Current.Login(AuthenticationModel.Current.CurrentUser);
                }
                catch (Exception ex)
                {
                    // Something bad happens, show the error.
                    Execute.OnUIThread(
                        () => (System.Windows.Application.Current as TORVALIX.Windows.Controls.IMirevexApplication).Alert(ex.Message));
                }
            }
        }

        /// <summary>
        /// Removes the handlers added in both the constructor and Initialize, so no event from the
        /// model, settings, connection or logout still reaches this instance.
        /// </summary>
        public override void Release()
        {
            UserSettings.Instance.PropertyChanged -=
                new PropertyChangedEventHandler(this.OnSettingsPropertyChanged);
            LibraryModel.Instance.Books.CollectionChanged -= OnBooksCollectionChanged;
            LibraryModel.Instance.LocalBooksLoaded -= OnLocalBooksLoaded;
            LibraryModel.Instance.ArchivedBooksLoaded -= OnArchivedBooksLoaded;
            LibraryModel.Instance.Refreshing -= OnRefreshing;
            ConnectionHelper.IsConnectedChanged -= ConnectionHelper_IsConnectedChanged;
            AuthenticationModel.Current.LogoutCompleted -= OnLogoutCompleted;
        }

        public override void OnReveal()
        {
            base.OnReveal();
            // After a logout, new collections are made, Source is rebound, the sort is reapplied
            // to the new view, and the model's current books are added in one batch.
            if (_didLogOut)
            {
                // reset the view model so that we don't load the old books
                _didLogOut = false;
                _bookViewModels = new OptimizedObservableCollection<LibraryBookViewModel>();
                _bookViewModelsCache = new List<LibraryBookViewModel>();
                Books.Source = BookViewModels;
                Sort(SortingMethod);
                AddItemsDelayed(LibraryModel.Instance.Books);
            }

            // Rebuilds the recent list, then raises RecentBooks so the binding reads it again.
            AddRecentBooks();
            NotifyPropertyChanged(() => RecentBooks);

            // The window title comes from the localized app_library string, and the subtitle is
            // cleared.
            ApplicationModel.Current.Title = LocalStringExtension.Lookup("app_library");
            ApplicationModel.Current.Subtitle = null;

        }

        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Accessible mode forces the list layout. A sort change applies the sort read from the
            // sender. The hide-books setting remaps Filter.
            if (e.PropertyName.Equals("EnableAccessibleMode"))
            {
                SwitchToListLayoutInAccessibleMode();
                NotifyPropertyChanged(() => IsAccessibleMode);
            }
            else if (e.PropertyName.Equals("LibrarySorting"))
            {
                Sort(((UserSettings)sender).LibrarySorting);
            }
            else if (e.PropertyName.Equals("HideBooksNotOnThisComputer"))
            {
                InvalidateHideBooksNotOnThisComputer();
            }
            else if (e.PropertyName == "EnableAccessibleMode")
            {
                NotifyPropertyChanged(() => IsAccessibleMode);
            }
        }

        private void InvalidateHideBooksNotOnThisComputer()
        {
            // Maps the setting onto Filter: true shows only local books, false shows all books.
            if (UserSettings.Instance.HideBooksNotOnThisComputer)
            {
                Filter = LibraryFilter.Local;
            }
            else
            {
                Filter = LibraryFilter.All;
            }
        }

        /// <summary>
        /// This method listens to changes in the LibraryModel, and updates the appropriate book view models.
        /// </summary>
        private void OnBooksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // A batch may arrive as one item that is itself a list. For example, NewItems
                    // holding one list of 20 books is unwrapped to those 20 books and sent to
                    // AddItemsDelayed.
                    IList items = (e.NewItems.Count > 0 && (e.NewItems[0] is IList))
                        ? e.NewItems[0] as IList : e.NewItems;
                    // A single book is appended to both the cache and the display. It also gets a
                    // DownloadCompleted handler, so the Local filter refreshes when its download
                    // ends.
                    if (items.Count == 1)
                    {
                        //this is the single newly downloaded book case, even if we are 
                        //currently on the library settings screen.
                        var book = items[0] as LibraryBook;
                        var model = new LibraryBookViewModel(book);
                        model.AutomaticDownloadStarted += OnAutomaticDownloadStarted;
                        book.DownloadCompleted += BookDownloadCompleted;
                        _bookViewModelsCache.Add(model);
                        BookViewModels.Add(model);
                    }
                    else
                    {
                        // Several books go through AddItemsDelayed, which refills the display from
                        // the whole cache. RecentBooks is then raised because the cache changed.
                        AddItemsDelayed(items.Cast<LibraryBook>().ToList());
                        NotifyPropertyChanged(() => RecentBooks);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (LibraryBook item in e.OldItems)
                    {
                        // The cache is dropped from too, or the next batch's refill shows the book
                        // again.
                        _bookViewModelsCache.RemoveAll(x => x.Book == item);
                        //find bookview model
                        var book = BookViewModels.Where(x => x.Book == item).FirstOrDefault();
                        if (book != null)
                        {
                            item.DownloadCompleted -= BookDownloadCompleted;
                            BookViewModels.Remove(book);
                        }

                        //remove from recent reads if present
                        var recentlyRemovedBooks = new List<LibraryBookViewModel>();
                        foreach (var vm in _recentReads)
                        {
                            // Matches by Book.Equals on the removed view model's book. Matches are
                            // collected first, then removed after the loop, because removing while
                            // enumerating _recentReads throws.
                            if (book != null && book.Book != null && vm != null && vm.Book != null && vm.Book.Equals(book.Book))
                            {
                                recentlyRemovedBooks.Add(vm);
                            }
                        }

                        foreach (var removedBook in recentlyRemovedBooks)
                        {
                            _recentReads.Remove(removedBook);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset clears only the displayed list. The cache and the recent list are left
                    // as they are.
                    BookViewModels.Clear();
                    break;
            }

            // Both counts are raised after every action, including actions the switch ignores.
            NotifyPropertyChanged(() => BookCount);
            NotifyPropertyChanged(() => FilteredCount);
        }

        /// <summary>
        /// Creates a view model for each of the given books, adds them to the cache
        /// and refills the library view from the cache in one step.
        /// </summary>
        /// <param name="books"></param>
        private void AddItemsDelayed(IEnumerable<LibraryBook> books)
        {
            // For example, with 5 cached view models and 3 new books, the display becomes all 8 in
            // cache order. The view's sort still orders what is shown.
            foreach (var book in books)
            {
                var bookviewmodel = new LibraryBookViewModel(book);

                //handle changes in a book's download state to add/remove badges in the library view
                bookviewmodel.AutomaticDownloadStarted += OnAutomaticDownloadStarted;
                
                _bookViewModelsCache.Add(bookviewmodel);
            }

            // Clearing and then adding the range replaces the displayed contents with the whole
            // cache.
            BookViewModels.Clear();
            BookViewModels.AddRange(_bookViewModelsCache);
        }


        private void AddRecentBooks()
        {
            // With an empty cache the method returns early, leaving the current recent list
            // untouched.
            if (_bookViewModelsCache == null || _bookViewModelsCache.Count() == 0) return;
            // Orders by the book's LastAccess, latest first.
            var sortedBooks = _bookViewModelsCache.OrderByDescending(vm => vm.Book.LastAccess).AsEnumerable();

            if (sortedBooks == null || sortedBooks.Count() == 0) return;

            if (_recentReads == null)
            {
                _recentReads = new SafeObservableCollection<LibraryBookViewModel>();
            }
            _recentReads.Clear();

            int addCount = 0;
            foreach (var book in sortedBooks)
            {
                // Stops after ten additions. Non-local books are skipped, and a book already in
                // the list (by Book.Equals) is not counted again. For example, 15 local books give
                // the ten accessed most recently.
                if (addCount == 10) break;
                if (book.IsLocal)
                {
                    bool isInRecentReads = false;
                    foreach (LibraryBookViewModel rBook in _recentReads)
                    {
                        if (((Book)rBook.Book).Equals((Book)book.Book))
                        {
                            isInRecentReads = true;
                            break;
                        }
                    }
                    if (!isInRecentReads)
                    {
                        _recentReads.Add(book);
                        addCount++;
                    }

                }
            }
        }

        private void OnLogoutCompleted(object sender, EventArgs e)
        {
            // Only the flag and the display change here; the full rebuild waits for the next
            // OnReveal. Books that are not local are removed from the display at once.
            _didLogOut = true;
            RemoveArchivedBooks();
            NotifyPropertyChanged(() => BookCount);
            NotifyPropertyChanged(() => FilteredCount);
        }

        private void RemoveArchivedBooks()
        {
            // Non-local view models are collected first and removed afterwards, since removing
            // during the foreach over BookViewModels would throw. The cache is not changed.
            var archivedBooks = new List<LibraryBookViewModel>();
            foreach (var book in BookViewModels)
            {
                if (!book.IsLocal)
                {
                    archivedBooks.Add(book);
                }
            }

            foreach (var book in archivedBooks)
            {
                BookViewModels.Remove(book);
            }
        }

        /// <summary>
        /// Resets the cache of book view models when the library refreshes.
        /// </summary>
        private void OnRefreshing(object sender, EventArgs e)
        {
            // After this, the next batch add fills the display with only the view models created
            // since the refresh.
            _bookViewModelsCache = new List<LibraryBookViewModel>();
        }

        private void OnLocalBooksLoaded(object sender, EventArgs e)
        {
            // Once the books have loaded, the saved sort is reapplied, except in accessible mode.
            if (!UserSettings.Instance.EnableAccessibleMode)
            {
                Sort(SortingMethod);
            }
        }

        private void OnArchivedBooksLoaded(object sender, EventArgs e)
        {
            if (!UserSettings.Instance.EnableAccessibleMode)
            {
                Sort(SortingMethod);
            }
        }

        /// <summary>
        /// streaming download on the library page, add this to the recent books control so
        /// that it moves to the front and the click event selects it
        /// </summary>
        private void OnAutomaticDownloadStarted(object sender, EventArgs e)
        {
            var vm = sender as LibraryBookViewModel;
            // The handler detaches itself, so it runs at most once per view model.
            vm.AutomaticDownloadStarted -= OnAutomaticDownloadStarted;
            foreach (var book in _recentReads)
            {
                // Any recent entry with the same Isbn is removed first. The view model is then
                // inserted at the front and made the selection.
                if (book.Book.Isbn == vm.Book.Isbn)
                {
                    _recentReads.Remove(book);
                    break;
                }
            }
            _recentReads.Insert(0, vm);

            SelectedBookViewModel = vm;
            NotifyPropertyChanged(() => SelectedBookViewModel);
        }

        private void BookDownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            // Only the Local filter depends on download state, so only that filter needs a refresh
            // when a download completes.
            if (Filter == LibraryFilter.Local)
            {
                RefreshView();
            }
        }

        private void SwitchToListLayoutInAccessibleMode()
        {
            if (UserSettings.Instance.EnableAccessibleMode)
            {
                Layout = LibraryLayout.List;
            }
        }

        /// <summary>
        /// Sorts the collection by the specified LibrarySort member
        /// </summary>
        public void Sort(LibrarySort sortMethod)
        {
            // Author and LastNameStyled share one ordering. Any other value leaves the view's
            // current sort unchanged.
            switch (sortMethod)
            {
                case LibrarySort.Author:
                case LibrarySort.LastNameStyled:
                    SortByAuthor();
                    break;
                case LibrarySort.Recent:
                    SortByLastAccess();
                    break;
                case LibrarySort.Title:
                    SortByTitle();
                    break;
                case LibrarySort.PurchaseDate:
                    SortByPurchaseDate();
                    break;
                default:
                    break;
            }
        }

        public void SortByTitle()
        {
            // DeferRefresh folds the clear and the adds into a single view refresh when it is
            // disposed. The second key breaks ties between equal titles.
            using (this.Books.View.DeferRefresh())
            {
                this.Books.View.SortDescriptions.Clear();
                this.Books.View.SortDescriptions.Add(new SortDescription("SortableTitle", ListSortDirection.Ascending));
                this.Books.View.SortDescriptions.Add(new SortDescription("Book.Author", ListSortDirection.Ascending));
            }
        }

        public void SortByAuthor()
        {
            using (this.Books.View.DeferRefresh())
            {
                this.Books.View.SortDescriptions.Clear();
                // Author first, then title for books by the same author.
                this.Books.View.SortDescriptions.Add(new SortDescription("Book.Author", ListSortDirection.Ascending));
                this.Books.View.SortDescriptions.Add(new SortDescription("SortableTitle", ListSortDirection.Ascending));
            }
        }

        public void SortByLastAccess()
        {
            using (this.Books.View.DeferRefresh())
            {
                this.Books.View.SortDescriptions.Clear();
                // Most recently accessed first, with title and then author breaking ties between
                // equal access times.
                this.Books.View.SortDescriptions.Add(new SortDescription("Book.LastAccess", ListSortDirection.Descending));
                this.Books.View.SortDescriptions.Add(new SortDescription("SortableTitle", ListSortDirection.Ascending));
                this.Books.View.SortDescriptions.Add(new SortDescription("Book.Author", ListSortDirection.Ascending));
            }
        }

        public void SortByPurchaseDate()
        {
            using (this.Books.View.DeferRefresh())
            {
                this.Books.View.SortDescriptions.Clear();
                // Latest purchase first, then latest access, title and author as successive
                // tie-breakers.
                this.Books.View.SortDescriptions.Add(new SortDescription("Book.PurchasedDate", ListSortDirection.Descending));
                this.Books.View.SortDescriptions.Add(new SortDescription("Book.LastAccess", ListSortDirection.Descending));
                this.Books.View.SortDescriptions.Add(new SortDescription("SortableTitle", ListSortDirection.Ascending));
                this.Books.View.SortDescriptions.Add(new SortDescription("Book.Author", ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Filters an item for the view
        /// </summary>
        private bool FilterItem(object obj)
        {
            // Items that are not LibraryBookViewModel are always hidden.
            var item = obj as LibraryBookViewModel;

            if (item != null)
            {
                return (this.FilterByMetaData(item.Book) && this.FilterByBookSource(item.Book));
            }

            return false;
        }

        /// <summary>
        /// This function will enable text filtering for the library view. 
        /// The in-view search type will allow for filtering of the 
        /// BookViewModels collection by: Title, Author, Isbn from the full bookset.
        /// </summary>
        private bool FilterByMetaData(LibraryBook book)
        {
            if (String.IsNullOrEmpty(this.FilterString))
            {
                // If the Search  string is empty then we include every book in the results.
                return true;
            }
            else
            {
                // A case-insensitive substring test on Title, BestIsbn and Author, with null
                // fields skipped. For example, "SMI" matches the author "Smith".
                if ((book.Title != null && book.Title.ToLower().Contains(this.FilterString.ToLower())) ||
                     (book.BestIsbn != null && book.BestIsbn.ToLower().Contains(this.FilterString.ToLower())) ||
                     (book.Author != null && book.Author.ToLower().Contains(this.FilterString.ToLower())))
                {
                    return true;
                }
            }

            // If the search string is populated then books that match neither 
            // Isbn, Author or Title are filtered.
            return false;
        }

        private bool FilterByBookSource(LibraryBook book)
        {
            // Archived means archived and not local, so a book that is both shows only under Local
            // and All. An unknown filter value hides every book.
            switch (this.Filter)
            {
                case LibraryFilter.All:
                    return true;
                case LibraryFilter.Local:
                    return book.IsLocal;
                case LibraryFilter.Archived:
                    return book.IsArchived && !book.IsLocal;
                default:
                    return false;
            }
        }

        private void RefreshView()
        {
            // Re-runs FilterItem over every item, then raises IsResultsEmpty, which counts the
            // view again.
            this.Books.View.Refresh();
            this.NotifyPropertyChanged(() => IsResultsEmpty);
        }

        /// <summary>
        /// this command handles the sync now button. This button allows the user to manually sync the library
        /// </summary>
        public ICommand SyncCommand
        {
            get
            {
                // Each press starts a model refresh, which fires Refreshing and so clears the
                // cache through OnRefreshing.
                return new RelayCommand(
                    x => LibraryModel.Instance.Refresh());
            }
        }
    }
}
