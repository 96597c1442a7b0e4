/*
 * Drives a store page that shows either the special-collection list or one selected catalog with
 * its featured book and a paged, growing list of books. Selecting a catalog through the
 * SelectedCatalog setter resets the featured-book caches and paging. Books come either from a
 * matching special collection held by StoreModel or from GetCatalog calls, whose completion event
 * appends results to the same collection. The featured book is shown in two steps: a provisional
 * view is built and its full details are requested, and only when those details arrive is the
 * public FeaturedBook filled. Load may receive an ad to open, Initialize then turns that ad into a
 * catalog, and Release detaches the StoreModel handlers and clears the static Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using TORVALIX.Mirevex.Windows.Views.Application;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Data;
using TORVALIX.Models;
using TORVALIX.Navigation;
using TORVALIX.Store.Data;
using TORVALIX.Store.Services;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;
using System.ComponentModel;
using TORVALIX.Messaging;
using System.Web;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
	public class CatalogsViewModel : ApplicationViewModel
	{
		private int _resultsPage = 1; //  Initialized to 1 (pages count from 0), because after loading the default category, we'll get the next set of results.
		private const int _booksPerPage = 40;
		/// <summary>
		/// _tempFeaturedBook holds the provisional view whose details are being fetched;
		/// _featuredBook is set only once those details arrive, and it is what FeaturedBook
		/// returns.
		/// </summary>
		private StoreBookView _featuredBook = null;
		private StoreBookView _tempFeaturedBook = null;
		/// <summary>
		/// Tab passed as the second Load parameter; when set, the back command returns to it
		/// instead of reselecting the featured collection.
		/// </summary>
		private TabItem _backNavigationItem;

		private ObservableCollection<StoreBookViewModel> _books;
		private ObservableCollection<Catalog> _catalogs;
		private Catalog _selectedCatalog;
		private bool _isExecutingGetBooksInCategoryAsync;
		/// <summary>
		/// Ad passed in Load; while it is set, Initialize opens a catalog built from it.
		/// </summary>
		private Ad _currentAd;

        private Visibility moreResultsButtonVisibility;

        enum CatalogViewStates
        {
            AllCatalogs,
            CatalogSelected
        }

        internal static CatalogsViewModel Instance
        {
            get;
            set;
        }

        /// <summary>
        /// Built lazily, and only when the selected catalog matches a special collection with at
        /// least one book. In every other case it stays null here and is created by
        /// OnGetCatalogCompleted, so readers must handle null.
        /// </summary>
        public ObservableCollection<StoreBookViewModel> Books
        {
            get
            {
                if (_books == null)
                {
                    //  Make sure _selectedCatalog.Id has a value before trying to set _books.   The server will
                    //  return every single book in the catalog if there is no Category.Id.
					if (SelectedCatalog != null && SelectedCatalog.Id != null && StoreModel.Instance.SpecialCollections != null && StoreModel.Instance.SpecialCollections.Collections != null)
                    {
						// Collections are matched by catalog Id; if no collection has this Id, no
						// books are built here.
						SpecialCollection collection = StoreModel.Instance.SpecialCollections.Collections.FirstOrDefault(c => c.Catalog.Id == SelectedCatalog.Id);
						if (collection != null && collection.Collection != null)
						{
							List<Book> collectionBooks = collection.Collection.ToList();
							if (collectionBooks.Count > 0)
							{
								_books = new ObservableCollection<StoreBookViewModel>(collectionBooks.ConvertAll(book => new StoreBookViewModel(book)));
							}
						}
						
                    }
                   
                }

                return _books;
            }
            

        }

        public ObservableCollection<SpecialCollection> SpecialCollections
        {
            get
            {
                return StoreModel.Instance.SpecialCollections.Collections;
            }
        }

		/// <summary>
		/// Reading this starts the featured-book lookup but returns the earlier result. On the
		/// first read after a catalog change it builds _tempFeaturedBook, subscribes to
		/// BookDetailsRetrieved and requests details, yet returns _featuredBook, which stays null
		/// until OnBookDetailsRetrieved sets it and raises the change again.
		/// </summary>
		public StoreBookView FeaturedBook
		{
			get
			{
				if (SelectedCatalog == null)
				{
					return null;
				}
				else if (_tempFeaturedBook == null)
				{
					//  This is the first time we're getting at the FeaturedBook.  
					//  Server data already has FeaturedBook metadata if there is a catalog.
					//  Otherwise take the first book.
					//  If there isn't a book, it's because of a 404 returned by the server.

					if (SelectedCatalog.FeaturedBook != null)
					{
						_tempFeaturedBook = new StoreBookView() { DataContext = new StoreBookViewModel(SelectedCatalog.FeaturedBook) };
					}
					else if (Books != null && Books.FirstOrDefault() != null)
					{
						// Falling back to the first book can trigger the lazy Books build above.
						_tempFeaturedBook = new StoreBookView() { DataContext = Books.FirstOrDefault() };
					}


					if (_tempFeaturedBook != null)
					{
						// The handler is attached before the request is sent, and
						// OnBookDetailsRetrieved removes it when the matching ISBN arrives.
						StoreModel.Instance.BookDetailsRetrieved += new BookDetailsRetrievedHandler(OnBookDetailsRetrieved);

						//  Grab all the metadata for this book so that we can display 
						//  all the book details.
						StoreModel.Instance.LoadBookDetailsAsync((_tempFeaturedBook.DataContext as StoreBookViewModel).Book);

					}
				}
 
                return _featuredBook;
			}
		}

		public Catalog SelectedCatalog
		{
			get
			{
				return _selectedCatalog;
			}
			set
			{
				_selectedCatalog = value;
				// Clearing both featured-book fields makes the next FeaturedBook read start a
				// fresh lookup for the new catalog.
				_featuredBook = null;
				_tempFeaturedBook = null;

				//  If _selectedCatalog.Id is null, we're opening an ad.  Set _currentAd to null here so we don't wind up with an ad on top of the special collection list
				if (_selectedCatalog != null && _selectedCatalog.Id == null)
				{
					_currentAd = null;
				}


				if (_selectedCatalog != null && String.IsNullOrEmpty(_selectedCatalog.Summary))
				{
                    // A null or empty summary is stored as an empty string, so Summary is not null
                    // after a catalog is selected.
                    _selectedCatalog.Summary = "";
				}

				NotifyPropertyChanged(() => SelectedCatalog);

				NotifyPropertyChanged(() => FeaturedBook);

				// The title change is raised later on the message loop, after the catalog and
				// featured-book notifications have been handled.
				Execute.EndOfMessageLoop(() =>
				{
					NotifyPropertyChanged(() => SelectedCatalogTitle);
				});
                // Paging restarts at 1 for each selection, and the more-results button stays
                // hidden until a GetCatalog reply reports more books.
                _resultsPage = 1;
                MoreResultsButtonVisibility = Visibility.Collapsed;
                if (Books == null || Books.Count < 25)
                    MoreResultsButtonVisibility = Visibility.Collapsed;
               
			}
		}


		public string SelectedCatalogTitle
		{
			get
			{
				if (SelectedCatalog != null)
				{
					// HtmlDecode turns entities in the server title into text, so "Art &amp;
					// Design" is shown as "Art & Design".
					return HttpUtility.HtmlDecode(SelectedCatalog.Title);
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Handlers attached here keep this instance reachable from StoreModel until Release
		/// removes them.
		/// </summary>
		public CatalogsViewModel()
		{
			StoreModel.Instance.GetCatalogCompleted += OnGetCatalogCompleted;
			StoreModel.Instance.SpecialCollectionsChanged += OnSpecialCollectionsChanged;
			Instance = this;

		}

		public ICommand BackButtonClickedCommand
		{
			get
			{
				// Clears the current catalog and ad, then goes back to the tab given in Load if
				// there is one, otherwise reselects the featured collection, and finally switches
				// to the all-catalogs state.
				return new RelayCommand((param) =>
				{
                    //  Reset the "See more results" button back to Collapsed when navigate back
                    //  to the initial view.  If the user navigates-away while on a catalog that has 
                    //  more results, that doesn't mean they want to "See more results" when they come back.
                    MoreResultsButtonVisibility = System.Windows.Visibility.Collapsed;
                    _resultsPage = 0;

					if(Books != null && Books.Count > 0)
						Books.Clear();

					_currentAd = null;
					_featuredBook = null;
					_tempFeaturedBook = null;
					SelectedCatalog = null;

					NotifyPropertyChanged(() => FeaturedBook);

					if (_backNavigationItem != null)
					{
						StoreViewModel.Instance.SelectedNavigationItem = _backNavigationItem;
					}
					else if (StoreModel.Instance.SpecialCollections != null && StoreModel.Instance.SpecialCollections.FeaturedCollection != null) 
					{
						SelectedCatalog = StoreModel.Instance.SpecialCollections.FeaturedCollection.Catalog;
					}
					
                    NotifyStateChanged(CatalogViewStates.AllCatalogs);
				});
			}
		}
        public ICommand OpenCatalogCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
					// _books is cleared before selection, so the setter's Books read rebuilds it
					// from the new catalog's special collection.
					_books = null;
                    SelectedCatalog = (param as SpecialCollection).Catalog;
                    NotifyPropertyChanged(() => Books);

                    NotifyStateChanged(CatalogViewStates.CatalogSelected);
                });
            }
        }

		public ICommand NextPageCommand
		{
			get 
			{
				return new RelayCommand((param) =>
				{
                    // Requests the page stored in _resultsPage; OnGetCatalogCompleted appends its
                    // books and advances the counter, so each click loads the next page.
                    if (SelectedCatalog != null)
                        StoreModel.Instance.GetCatalog(SelectedCatalog.Id, _resultsPage);
                     
                     
				});
			}
        }

		public ICommand ShowBookDetailCommand
		{
			get
			{
				return new RelayCommand((param) =>
				{
					// Reads the book from _featuredBook, the view filled with full details by
					// OnBookDetailsRetrieved.
					Book selectedBook = (_featuredBook.DataContext as StoreBookViewModel).Book;
					// Free books go straight into the library and the library view opens; other
					// books open the detail dialog.
					if (selectedBook is TORVALIX.Store.Services.DTO.FreeBook)
					{
						LibraryModel.Instance.Add(selectedBook as TORVALIX.Store.Services.DTO.FreeBook);

						ApplicationModel.Current.Navigation.Navigate(new NavigationItem<Library.LibraryView>());
					}
					else
					{
						DialogViewModel.Instance.Navigate(new NavigationItem<BookDetailView>(selectedBook));
					}
				});
			}
		}

        /// <summary>
        /// Forwards to the application-wide busy flag, so the busy state is shared with other
        /// views.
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
            }
        }

        public Visibility MoreResultsButtonVisibility
        {
            get { return moreResultsButtonVisibility; }
            set
            {
                moreResultsButtonVisibility = value;
                NotifyPropertyChanged(() => MoreResultsButtonVisibility);
            }
        }

		public override void Initialize()
		{
			base.Initialize();

			// The ad's TargetValue becomes the catalog Id; if it is null, the SelectedCatalog
			// setter also drops _currentAd.
			if (_currentAd != null)
			{
				Catalog catalog = new Catalog();
				catalog.Title = _currentAd.Name;
				catalog.Id = _currentAd.TargetValue;
				catalog.Summary = _currentAd.Description;
				SelectedCatalog = catalog;

				NotifyStateChanged(CatalogViewStates.CatalogSelected);
			}
			else if (StoreModel.Instance.SpecialCollections != null && StoreModel.Instance.SpecialCollections.FeaturedCollection != null)
			{
				this.SelectedCatalog = StoreModel.Instance.SpecialCollections.FeaturedCollection.Catalog;

				NotifyStateChanged(CatalogViewStates.AllCatalogs);

			}
		}

		public override void Load(object parameters)
		{
			base.Load(parameters);
			
			// parameters is treated as an array: element 0 is the Ad to open and an optional
			// element 1 is the TabItem to return to.
			if (parameters != null && (parameters as Array).Length > 0)
			{
				_currentAd = (parameters as Array).GetValue(0) as Ad;

				// The loading state and busy flag set here are cleared by OnGetCatalogCompleted
				// when the catalog reply arrives.
				NotifyStateChanged(LoadingStates.Loading);
				this.IsBusy = true;
                StoreModel.Instance.GetCatalog(_currentAd.TargetValue);
				if ((parameters as Array).Length > 1)
				{
					_backNavigationItem = (parameters as Array).GetValue(1) as TabItem;
				}
			}
		}

		public override void Release()
		{
			base.Release();
			// Instance and both handlers are cleared so this view model no longer receives
			// StoreModel events after release.
			Instance = null;
			StoreModel.Instance.GetCatalogCompleted -= OnGetCatalogCompleted;
			StoreModel.Instance.SpecialCollectionsChanged -= OnSpecialCollectionsChanged;
		}

		private void OnGetCatalogCompleted(object sender, GetBooksByCategoryCompletedEventArgs e)
		{
			// _books may still be null when the catalog came from an ad or from a collection with
			// no books, so a fresh collection is created to append to.
			if (_books == null)
			{
				_books = new ObservableCollection<StoreBookViewModel>();
			}
			//  Notify property changed
			NotifyStateChanged(LoadingStates.Loaded);
            NotifyStateChanged(CatalogViewStates.CatalogSelected);
			IsBusy = false;

			if (e.Books != null)
			{
                // Books are added on the Dispatcher's thread, the thread that owns the bound
                // collection.
                Dispatcher.Invoke(new Action(() =>
                {
                    foreach (Book book in e.Books)
                    {
                        _books.Add(new StoreBookViewModel(book));
                    }


                }));
                
				// For example, a reply for page 2 sets _resultsPage to 3, the page NextPageCommand
				// asks for next.
				_resultsPage = e.CurrentPage + 1;
			}
			// The button is shown only while the server reports that more books remain.
			MoreResultsButtonVisibility = e.NoMoreBooks == false ? Visibility.Visible : Visibility.Collapsed;
			NotifyPropertyChanged(() => Books);
			NotifyPropertyChanged(() => FeaturedBook);

		}

		private void OnBookDetailsRetrieved(object sender, BookDetailsEventArgs e)
		{
			// Details for other books are ignored; only the ISBN of the pending provisional book
			// completes the lookup.
			if (_tempFeaturedBook != null && e.Book.Isbn == (_tempFeaturedBook.DataContext as StoreBookViewModel).Book.Isbn)
			{
				//  We've got all the metadata for the _tempFeaturedBook.   We can remove the BookDetailRetrieved handler and set the FeaturedBook proprery.

				StoreModel.Instance.BookDetailsRetrieved -= OnBookDetailsRetrieved;

                _featuredBook = new StoreBookView() { DataContext = new StoreBookViewModel(e.Book) };
			

                NotifyPropertyChanged(() => FeaturedBook);
				
			}
		}

		private void OnSpecialCollectionsChanged(object sender, EventArgs e)
		{
			// The featured collection is selected only when nothing is selected yet, so an open
			// catalog is not replaced.
			if (SelectedCatalog == null && StoreModel.Instance.SpecialCollections.FeaturedCollection != null)
			{
				SelectedCatalog = StoreModel.Instance.SpecialCollections.FeaturedCollection.Catalog;
			}
		}
	}
}
