/*
 * Drives the store recommendations page. On the first Initialize it marks the app busy, picks up
 * to six random library vault books that have an ISBN and asks the store model for recommendations
 * based on them. If none come back, the completion handler falls back to the store's featured
 * books; it then clears busy on the UI thread and adds the books one per timer tick. Adding the
 * first book makes FeaturedBook build a view for it and request its full details, which replace
 * that view's DataContext when they arrive.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Models;
using TORVALIX.Models.Primitives;
using TORVALIX.Navigation;
using TORVALIX.Store.Data;
using TORVALIX.Store.Services;
using TORVALIX.Store.Services.Async;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class RecommendationsViewModel : ApplicationViewModel
    {
        public RecommendationsViewModel()
        {
            Books = new ObservableCollection<StoreBookViewModel>();
        }

        private bool _areRecommendationsAvailable;

        /// <summary>
        /// Setting this also raises change for AreRecommendationsNotAvailable, because that
        /// property only negates it.
        /// </summary>
        public bool AreRecommendationsAvailable
        {
            get
            {
                return _areRecommendationsAvailable;
            }
            set
            {
                _areRecommendationsAvailable = value;
                NotifyPropertyChanged(() => AreRecommendationsAvailable);
                NotifyPropertyChanged(() => AreRecommendationsNotAvailable);
            }
        }

        public bool AreRecommendationsNotAvailable
        {
            get
            {
                return !AreRecommendationsAvailable;
            }
        }

        public ObservableCollection<StoreBookViewModel> Books { get; set; }

        private StoreBookView _featuredBook;

        public StoreBookView FeaturedBook
        {
            get
            {
                // The view is created once, lazily, when the first book is present, and later
                // reads return the same view. The detail request and the subscription happen only
                // on that first creation.
                if (Books != null && Books.Count > 0 && _featuredBook == null)
                {
                    _featuredBook = new StoreBookView() { DataContext = Books.FirstOrDefault() };
                    StoreModel.Instance.BookDetailsRetrieved += OnBookDetailsRetrieved;
                    StoreModel.Instance.LoadBookDetailsAsync((_featuredBook.DataContext as StoreBookViewModel).Book);
                }

                return _featuredBook;
            }
        }

        /// <summary>
        /// Reads and writes the application-wide busy flag, then moves the view to the Busy or
        /// Loaded visual state to match.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return ApplicationModel.Current.IsBusy;
            }
            set
            {
                ApplicationModel.Current.IsBusy = value;
                NotifyPropertyChanged(() => IsBusy);

                if (IsBusy)
                {
                    NotifyStateChanged(LoadingStates.Busy, true);
                }
                else
                {
                    NotifyStateChanged(LoadingStates.Loaded, true);
                }
            }
        }


        /// <summary>
        /// Each item gets a random double key, and the pairs are sorted by key. Keys 0.7, 0.2 and
        /// 0.5 for A, B and C order them B, C, A, and a maxCount of 2 yields B, C. When two items
        /// draw the same key, only the later one is kept. The seed is the current millisecond, and
        /// the result is a deferred query.
        /// </summary>
        private static IEnumerable<SomeType> PickSomeInRandomOrder<SomeType>(IEnumerable<SomeType> someTypes, int maxCount)
        {
            Random rnd = new Random(DateTime.Now.Millisecond);

            Dictionary<double, SomeType> sortingDictionary = new Dictionary<double, SomeType>();
            foreach (SomeType sT in someTypes)
            {
                sortingDictionary[rnd.NextDouble()] = sT;
            }
            return (from KVP in sortingDictionary orderby KVP.Key ascending select KVP).Take(maxCount).Select(KVP => KVP.Value);
        }                 

        private void OnGetRecommendationsComplete(object sender, GetRecommendationsCompletedEventArgs e)
        {
            // Null or empty results mark recommendations unavailable and use the featured books
            // instead. If those are null too, nothing is added.
            AreRecommendationsAvailable = e.Books != null && e.Books.Count > 0;
            IEnumerable<Book> bookCollection = (AreRecommendationsAvailable) ?
                e.Books :
                (StoreModel.Instance.FeaturedBooks != null ? 
                StoreModel.Instance.FeaturedBooks.ToList<Book>() : null);

            Execute.OnUIThread(
                () =>
                {
                    IsBusy = false;
                    AddItemsDelayed(bookCollection);
                });
        }

        private void OnBookDetailsRetrieved(object sender, BookDetailsEventArgs e)
        {
            // Only the detail response for the featured book's ISBN is used, and the handler
            // unsubscribes at once so later responses are ignored.
            if (e.Book.Isbn == (_featuredBook.DataContext as StoreBookViewModel).Book.Isbn)
            {
                StoreModel.Instance.BookDetailsRetrieved -= OnBookDetailsRetrieved;
                // A new view model, because StoreBookViewModel.Book raises no change.
                Execute.OnUIThread(() => _featuredBook.DataContext = new StoreBookViewModel(e.Book));
                NotifyPropertyChanged(() => FeaturedBook);
            }
        }
    

    /// <summary>
    /// Adds the books to the list one at a time to animate its appearance.
    /// </summary>
    /// <param name="books"></param>
    private void AddItemsDelayed(IEnumerable<Book> books)
    {
        // Adds one book per 5 ms tick at Background priority. With three books, ticks one to three
        // add items 0, 1 and 2, and the fourth tick stops the timer. The count is taken once up
        // front, and the first addition raises FeaturedBook so the featured view gets built.
        int index = 0;
        if (books == null) return;
        int count = books.Count();
        var timer =
            new DispatcherTimer(DispatcherPriority.Background)
                {
                    Interval = TimeSpan.FromMilliseconds(5)
                };
        timer.Tick += (s, e) =>
        {
            if (index == count)
            {
                    timer.Stop();
                    return;
            }
            Book book = books.ElementAt(index);
            Books.Add(new StoreBookViewModel(book));
            if (index == 0) NotifyPropertyChanged(() => FeaturedBook);
            index++;
        };
        timer.Start();
    }
   
        /// <summary>
        /// Set on the first Initialize and never reset, so later Initialize calls on the same
        /// instance skip the request.
        /// </summary>
        private bool _isLoaded = false;
        private BookDataServiceClient _bookClient;

        public ICommand ShowBookDetailCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Acts on the featured view's current book. A FreeBook is added to the library
                    // and the library view opens; any other book opens its detail dialog.
                    Book book = (FeaturedBook.DataContext as StoreBookViewModel).Book;
                    if (book is FreeBook)
                    {
                        LibraryModel.Instance.Add(book as FreeBook);
                        ApplicationModel.Current.Navigation.Navigate((new NavigationItem<LibraryView>()));
                    }
                    else
                    {
                        DialogViewModel.Instance.Navigate((new NavigationItem<BookDetailView>(book, true)));
                    }
                });
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            if (!_isLoaded)
            {
                _isLoaded = true;
                IsBusy = true;
                StoreModel.Instance.GetRecommendationsComplete += OnGetRecommendationsComplete;

                var books = PickSomeInRandomOrder(TORVALIX.Models.LibraryModel.Instance.BookVaultBooks.Cast<BookOwnershipInfoEx>().Where((b) => !String.IsNullOrEmpty(b.ISBN)), 6).ToList();

                // Each chosen vault book becomes a store Book that carries only its ISBN for the
                // request.
                var isbns = new List<Book>();
                foreach (var book in books)
                {
                    Console.WriteLine(book.ISBN);
                    var storeBook = new Book(book.ISBN);
                    isbns.Add(storeBook);
                }

                StoreModel.Instance.GetRecommendationsAsync(isbns, 10000);
            }
        }

        public override void Release()
        {
            base.Release();
            StoreModel.Instance.GetRecommendationsComplete -= OnGetRecommendationsComplete;
            StoreModel.Instance.BookDetailsRetrieved -= OnBookDetailsRetrieved;
            // Going through the IsBusy setter also returns the visual state to Loaded.
            IsBusy = false;
        }
    }
}
