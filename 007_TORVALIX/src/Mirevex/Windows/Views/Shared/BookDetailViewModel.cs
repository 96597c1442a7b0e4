/*
 * Drives a book detail dialog. It shows a store or library book with its formats, feature badges,
 * reviews and purchase panel, and it runs the buy, preview, download, delete and early-return
 * actions. Load takes the book from the navigation parameters. Initialize subscribes to the store
 * model and asks it for full details, and BookDetailsRetrieved then swaps in the detailed book,
 * prices the default format and re-raises every derived property. Picking a format through
 * CurrentFormat queues InvalidateCurrentFormat, which either restores _originalBook or copies
 * per-format details, cached in _bookDetails, onto a deep clone of the book. SetBookPurchaseState
 * then chooses one purchase state from login, connectivity and the user's library and vault
 * records, and Release undoes the subscriptions made by Initialize and Load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Linq;
using System.ComponentModel.Composition;
using TORVALIX.Mirevex.Windows.Views.Application;
using TORVALIX.Mirevex.Windows.Views.Store;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Globalization;
using TORVALIX.Messaging;
using TORVALIX.Models;
using TORVALIX.Models.Primitives;
using TORVALIX.Navigation;
using TORVALIX.Net;
using TORVALIX.Security;
using TORVALIX.Store.Data;
using TORVALIX.Store.Services.Async;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Media;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;
using Microsoft.Practices.ServiceLocation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Printing;

namespace TORVALIX.Mirevex.Windows.Views.Shared
{
	/// <summary>
	/// Exported for MEF composition. The Import properties below are filled by the container, while
	/// the event aggregator is pulled from the service locator in the constructor.
	/// </summary>
	[Export]
	public class BookDetailViewModel : ApplicationViewModel, IBookDetailViewModel
	{
		/// <summary>
		/// Resolved once in the constructor. OnAddToCartComplete publishes
		/// ShoppingCartUpdatedMessage through it so other views can refresh their cart.
		/// </summary>
		private readonly IEventAggregator _eventAggregator;
		/// <summary>
		/// The book as shown before any format switch. InvalidateCurrentFormat puts it back into
		/// Book when an eBook, EPUB or keyless format is chosen, and for store books
		/// BookDetailsRetrieved replaces it with the detailed copy.
		/// </summary>
		private Book _originalBook;
		/// <summary>
		/// Created lazily by OnBookPropertyChanged the first time a format without an included
		/// price needs its details fetched. Release unhooks its completion handler if it exists.
		/// </summary>
		private BookDataServiceClient _bookClient;
		/// <summary>
		/// Makes Initialize run once per instance, so the event handlers are never attached twice
		/// and details are requested only once.
		/// </summary>
		private bool _isInitialized;
		/// <summary>
		/// Set by Load when the second navigation parameter equals "IsNavigatingFromShoppingCart".
		/// BookDetailsRetrieved then leaves the buy button and availability panel alone and skips
		/// SetBookPurchaseState.
		/// </summary>
		private bool _isNavigatingFromShoppingCart;
		/// <summary>
		/// Backing list for AvailableFormats. It is created on first read with _defaultFomat at
		/// index 0, and later reads only append to it.
		/// </summary>
		private SafeObservableCollection<AlternateFormat> _availableFormats;
		private bool _isBookDetailsLoaded;

		[Import]
		public IStoreModel StoreModelRef { get; set; }
		/// <summary>
		/// Carries no Import attribute here. TrashButtonVisibility, SetBookPurchaseState and the
		/// library actions all dereference it, so it must be assigned before those run.
		/// </summary>
		public ILibraryModel LibraryModelRef { get; set; }
		[Import]
		public IDialogViewModel DialogViewModelRef { get; set; }
		[Import]
		public ApplicationModel ApplicationModelRef { get; set; }
		[Import]
		public IMessageDialog MessageDialogRef { get; set; }

		/// <summary>
		/// Plain auto-property, so each writer (BuyBookAction with the "adding" text,
		/// OnAddToCartComplete with the "added" text) raises its change notification by hand.
		/// </summary>
		public string AddToCartMessage { get; set; }

		/// <summary>
		/// Factory set from outside the class. BuyBookAction and SetBookPurchaseState call it with
		/// the current Book to build PurchaseConfirmation, so it must be set before either can
		/// reach the Purchase state.
		/// </summary>
		public Func<Book, object> NewPurchaseView { get; set; }

		/// <summary>
		/// Visual states for the cart overlay. Only CartOverlayVisible is raised in this class:
		/// after a purchase, while adding to the cart and when the add completes.
		/// </summary>
		private enum ShoppingCartStates
		{
			CartOverlayHidden,
			CartOverlayVisible
		}

		/// <summary>
		/// Toggled by ToggleDetailsAction. Initialize raises FewerDetails, which is also the
		/// default value of _currentDetailState, so the first toggle goes to MoreDetails.
		/// </summary>
		private enum BookDetailStates
		{
			FewerDetails,
			MoreDetails
		}

		/// <summary>
		/// Purchase-panel states. SetBookPurchaseState picks most of them; BuyBookAction,
		/// LoadBookDetails, InvalidateCurrentFormat, CancelPurchase, PurchaseCompleted and
		/// DownloadBookAction force particular ones.
		/// </summary>
		private enum BookPurchaseStates
		{
			Details,
			Purchase,
			AlreadyPurchased,
			DownloadImmediately,
			NotAvailable
		}

		/// <summary>
		/// Toggled by ToggleFeaturedReviewAction, which starts from Truncated.
		/// </summary>
		private enum FeaturedReviewStates
		{
			Expanded,
			Truncated
		}

		/// <summary>
		/// Maps the three known audio kinds to localized labels. Any other value throws an
		/// Exception naming the value, so the binding fails rather than showing a blank.
		/// </summary>
		public string AudioType
		{
			get
			{
				switch (Book.AudioType)
				{
					case BookAudioType.UNAVAILABLE:
						return LocalStringExtension.Lookup("store_book_detail_unavailable");
					case BookAudioType.PARTIAL:
						return LocalStringExtension.Lookup("store_book_detail_partial");
					case BookAudioType.FULLBOOK:
						return LocalStringExtension.Lookup("store_book_detail_full_book");
					default:
						throw new Exception(string.Format("Audio Type {0} unsupported in BookDetailView", Book.AudioType.ToString()));
				}
			}
		}

		/// <summary>
		/// Returns 0 whenever the book is missing or has no reviews, even if Book.Rating is set.
		/// Otherwise a non-zero Book.Rating wins over the reviews. Only when Rating is null or 0 is
		/// the reviews' mean used; for example, review ratings 5, 4 and 3 give 4.0.
		/// </summary>
		public double? AverageRating
		{
			get
			{
				if (Book == null || Book.Reviews == null || Book.Reviews.Count == 0)
					return 0D;

				if (Book.Rating != null && Book.Rating != 0)
					return Book.Rating.Value;

			    // Rating is nullable, so Average skips null ratings instead of counting them as
			    // zero.
			    return Book.Reviews.Average(review => review.Rating);
			}
		}

		private Book _book;
		/// <summary>
		/// The setter raises a change even when the same instance is assigned again. Other code
		/// instead mutates the current Book in place and calls NotifyPropertyChanged(() =&gt; Book)
		/// directly.
		/// </summary>
		public Book Book
		{
			get
			{
				return _book;
			}
			set
			{
			    _book = value;

				NotifyPropertyChanged(() => Book);
			}
		}

		public string BookTitle
		{
			get
			{
				// HTML entities in the title are decoded. Example: "&amp;" becomes "&".
				return HttpUtility.HtmlDecode(Book.Title);
			}
		}

		/// <summary>
		/// Each read sorts the shared Book.Reviews list in place, newest ReadAt first, then returns
		/// a fresh collection that excludes the featured review and keeps at most ten entries.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<Review> Reviews
		{
			get
			{
				if (Book.Reviews != null)
				{
					// The comparer reports two reviews as equal when either ReadAt fails to parse,
					// so unparsable dates keep no defined position among the parsed ones.
					Book.Reviews.Sort(delegate(Review obj1, Review obj2)
					{
						DateTime D1, D2;

						if (!DateTime.TryParse(obj1.ReadAt, out D1) || !DateTime.TryParse(obj2.ReadAt, out D2))
						{
							return 0;
						}
						else
						{
							// Comparing D2 to D1 reverses the natural order: a later ReadAt sorts
							// ahead of an earlier one.
							return D2.CompareTo(D1);
						}
					});
				}

				// Except works on distinct elements, so besides dropping FeaturedReview it
				// collapses duplicate Review entries. Take(10) caps the list after that removal.
				return new System.Collections.ObjectModel.ObservableCollection<Review>((Book.Reviews ?? new List<Review>()).Except(new Review[] { FeaturedReview }).Take(10));
			}
		}

		/// <summary>
		/// Ebook, textbook and hardback codes all map to the same "book" label. Any code not
		/// listed, such as CD, yields an empty string.
		/// </summary>
		public string ContentType
		{
			get
			{
				switch (Book.BookDataTypeCode)
				{
					case BookDataTypeCode.EBOOK:
						return LocalStringExtension.Lookup("store_book_detail_book");

					case BookDataTypeCode.TEXTMAGAZINE:
						return LocalStringExtension.Lookup("store_book_detail_magazine");

					case BookDataTypeCode.TEXTNEWSPAPER:
						return LocalStringExtension.Lookup("store_book_detail_newspaper");

					case BookDataTypeCode.TEXTBOOK:
						return LocalStringExtension.Lookup("store_book_detail_book");

					case BookDataTypeCode.HARDBACK:
						return LocalStringExtension.Lookup("store_book_detail_book");

					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// Picks the first review rated 3 or more in the list's current order, which is
		/// newest-first once Reviews has been read. If none qualifies, it takes the highest-rated
		/// review overall. It returns null for a null or empty review list.
		/// </summary>
		public Review FeaturedReview
		{
			get
			{
				if (Book.Reviews == null)
				{
					return null;
				}

				// A null rating compares false with >= 3, so unrated reviews never qualify here.
				// The explicit null test only restates that.
				Review review = (from r in Book.Reviews where r.Rating >= 3 && r.Rating != null select r).FirstOrDefault();

                if (review == null)
                {
                    // In a descending sort of nullable ratings, nulls come last, so an unrated
                    // review is chosen only when all reviews are unrated.
                    review = (from r in Book.Reviews orderby r.Rating descending select r).FirstOrDefault();
                }

				return review;
			}
		}

		/// <summary>
		/// Stands for the book's own format and always sits at index 0 of AvailableFormats. Load
		/// replaces it with the book's Format for non-eBook books. BookDetailsRetrieved copies the
		/// book's selling price and price string into it.
		/// </summary>
		AlternateFormat _defaultFomat = new AlternateFormat() { RawFormat = "eBook" };

		/// <summary>
		/// Cache of detailed alternate-format books keyed by ISBN, which is the same value as an
		/// AlternateFormat's PrimaryKey. It is filled by OnBookPropertyChanged and
		/// OnLoadFromMajorsCompleted, and read by AvailableFormats for prices and by
		/// TryLoadBookDetails for details.
		/// </summary>
		Dictionary<string, Book> _bookDetails = new Dictionary<string,Book>();
		/// <summary>
		/// Each read may grow the list: alternate formats are appended once they qualify and their
		/// price is known, and entries are never removed. If anything throws while building, the
		/// list is returned as far as it got.
		/// </summary>
		public SafeObservableCollection<AlternateFormat> AvailableFormats
		{
			get
			{
				try
				{
					// lockObject is static, so reads of this property in every instance of the
					// class share one lock.
					lock (lockObject)
					{
						if (_availableFormats == null)
						{
							_availableFormats = new SafeObservableCollection<AlternateFormat> { _defaultFomat };
						}
						else if (Book.BookDataTypeCode != BookDataTypeCode.EBOOK  &&  _availableFormats[0].BookDataType != Book.BookDataTypeCode)
						{
							_availableFormats[0].RawFormat = Book.Format;
						}

						// The formats list below already excludes EBOOK, so outside the "US"
						// client location this flag alone stops every alternate format from being
						// added.
						bool headphone = true;

						if (Platform.Instance.MirevexServicesUrls.EnvironmentUrls.ClientDetails.ClientLocation != "US")
						{
							headphone = false;
						}

						// The exact type name is compared, so library books get no alternates
						// while other Book types are checked.
						if (Book.AlternateFormats != null && this.Book.GetType().Name != "LibraryBook")
						{
							// At most the first five non-eBook alternates are considered.
							// OnBookPropertyChanged applies the same filter and cap.
							List<AlternateFormat> formats = Book.AlternateFormats.Where(a => a.BookDataType != BookDataTypeCode.EBOOK).Take(5).ToList();

							foreach (AlternateFormat af in formats)
							{
								// An alternate with no matching book by ISBN still qualifies; a
								// matching book qualifies only if it can be added to the cart.
								Book alternateBook = Book.AlternateFormatBooks.Where(afb => afb.Isbn == af.PrimaryKey).FirstOrDefault();

								if (alternateBook == null || alternateBook.CanAddToCart)
								{
									// De-duplicates by PrimaryKey, so repeated reads never append
									// the same format twice.
									if (_availableFormats.Where(a => a.PrimaryKey == af.PrimaryKey).FirstOrDefault() == null)
									{
										if (af.BookDataType == BookDataTypeCode.EBOOK || headphone)
										{
											// EPUB alternates are never offered here.
											if (af.BookDataType != BookDataTypeCode.EPUB)
											{
												if (af.IsPriceIncluded != null && (bool)af.IsPriceIncluded)
												{
													// The shown price is the format price minus the
													// book's promo discount, in the book's currency. For
													// example, 15.00 with a 3.00 discount gives the
													// formatted string for 12.00.
													af.UserSellingPriceString = CurrencyHelper.PriceToString(Book.Currency, af.Price - Book.PromoDiscount);

													_availableFormats.Add(af);
												}
												else
												{
													// We don't have the final fomat yet so we don't know the price.  See if we've determined the price.
													if (_bookDetails.ContainsKey(af.PrimaryKey))
													{
														// A format without an included price stays out until
														// its book is in _bookDetails.
														// OnLoadFromMajorsCompleted caches it and re-raises
														// this property, so the format then appears with the
														// cached selling price.
														af.Price = _bookDetails[af.PrimaryKey].UserSellingPrice;
														af.UserSellingPriceString = _bookDetails[af.PrimaryKey].UserSellingPriceString;

														_availableFormats.Add(af);
													}
												}
											}
										}
									}
								}
							}
						}

						return _availableFormats;

					}
				}
				catch (System.Exception ex)
				{
					return _availableFormats;
				}
			}
		}

		private Visibility _buyButtonVisibility = Visibility.Collapsed;
		/// <summary>
		/// On the platform named "MBM" the button is always collapsed, whatever value is assigned.
		/// </summary>
		public Visibility BuyButtonVisibility
		{
			get
			{
				return _buyButtonVisibility;
			}
			set
			{
				if (Platform.Instance.Name == "MBM")
					_buyButtonVisibility = Visibility.Collapsed;
				else
					_buyButtonVisibility = value;

				NotifyPropertyChanged(() => BuyButtonVisibility);
			}
		}

		private Visibility _productAvailabilityInfoVisibility = Visibility.Collapsed;
		public Visibility ProductAvailabilityInfoVisibility 
		{
			get
			{
				return _productAvailabilityInfoVisibility;
			}
			set
			{
				_productAvailabilityInfoVisibility = value;

				NotifyPropertyChanged(() => ProductAvailabilityInfoVisibility);
			}
		}

		private AlternateFormat _currentFormat;
		/// <summary>
		/// The setter raises CurrentFormat at once, but the Book swap and the new purchase state
		/// come later from the queued InvalidateCurrentFormat. Load writes _currentFormat directly
		/// to avoid queuing that work.
		/// </summary>
		public AlternateFormat CurrentFormat
		{
			get
			{
				return _currentFormat;

			}
			set
			{
				_currentFormat = value;

				InvalidateCurrentFormat();

				NotifyPropertyChanged(() => CurrentFormat);

				// need this for both full price book and when we have an alternate format for the book.
				Execute.EndOfMessageLoop(() =>
				{
					NotifyPropertyChanged(() => Features);
				});
			}
		}

		/// <summary>
		/// Chooses between the download and purchased texts by IsAvailableForDownload. That
		/// property's setter raises this one as well.
		/// </summary>
		public string AlreadyPurchasedMessage
		{
			get
			{
				return LocalStringExtension.Lookup(IsAvailableForDownload ? "store_download_book" : "store_book_purchased");
			}
		}

		private bool _isAvailableForDownoad;
		public bool IsAvailableForDownload
		{
			get { return _isAvailableForDownoad; }
			set 
			{
				_isAvailableForDownoad = value;
				NotifyPropertyChanged(() => IsAvailableForDownload);
				NotifyPropertyChanged(() => AlreadyPurchasedMessage);
			}
		}

		/// <summary>
		/// Captured by CartButtonLoadedCommand from its command parameter. Until a Button arrives,
		/// CartOffset returns the origin.
		/// </summary>
		Button _cartButton;
		/// <summary>
		/// Takes the ApplicationView origin in window coordinates, negates it and adds the header
		/// cart offset, giving the header cart's position relative to this view. For example, a
		/// view at (100, 50) and a header offset of (900, 20) give (800, -30).
		/// </summary>
		public Point CartOffset
		{
			get
			{
				if (_cartButton == null)
				{
					return new Point();
				}

				Window window = TreeHelper.FindParent<Window>(_cartButton);

				System.Windows.Media.GeneralTransform trans = TreeHelper.FindParent<ApplicationView>(_cartButton).TransformToAncestor(window);
				Point p = trans.Transform(new Point(0, 0));

				return new Point((p.X * -1) + MainHeaderViewModel.CartOffset.X, (p.Y * -1) + MainHeaderViewModel.CartOffset.Y);
			}
		}

		/// <summary>
		/// Places the message 34 units left of and 10 below the cart point, so (800, -30) becomes
		/// (766, -20). The second CartOffset read redoes the visual-tree transform.
		/// </summary>
		public Point MessageOffset
		{
			get
			{
				Point p = CartOffset;

				return new Point(p.X - 34, CartOffset.Y + 10);
			}
		}

		public double FirstRowHeight { get; set; }

		/// <summary>
		/// Hidden on the "MBM" platform. RelatedBooks itself is not gated by platform.
		/// </summary>
		public bool HasRelatedBooks
		{
			get 
			{
				if (Platform.Instance.Name == "MBM") 
					return false;

				return (this.Book.RelatedBooks != null) && (this.Book.RelatedBooks.Count > 0); 
			}
		}

		public bool IsBookReviewed
		{
			get { return Book.Reviews != null && Book.Reviews.Count > 0; }
		}

		private bool _isShoppingCartVisible;
		public bool IsShoppingCartVisible
		{
			get { return _isShoppingCartVisible; }
			set
			{
				_isShoppingCartVisible = value;

				NotifyPropertyChanged(() => IsShoppingCartVisible);
			}
		}

		/// <summary>
		/// Constant false; BookDetailsRetrieved still raises it so bindings re-read it.
		/// </summary>
		public bool IsPromotionMessageVisible { get { return false; } }
		public bool ShoppingCartHasItems
		{
			get
			{
				if (ShoppingCart == null || ShoppingCart.Items == null)
				{
					return false;
				}

				return ShoppingCartCount != 0;
			}
		}

		/// <summary>
		/// Sums the Quantity of every line in every cart item; for example, items with lines of 1
		/// and 2, and of 3, give 6. An empty Items collection makes ElementAt(0) throw, and the
		/// catch turns that, or any unconvertible quantity, into 0.
		/// </summary>
		public int ShoppingCartCount
		{
			get
			{
				try
				{
					if (ShoppingCart == null || ShoppingCart.Items == null || ShoppingCart.Items.ElementAt(0) == null)
					{
						return 0;
					}

					return ShoppingCart.Items.Sum(item => item.CartLineOut.Sum(lineItem => Convert.ToInt32(lineItem.Quantity)));
				}
				catch (System.Exception ex)
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Reads the static StoreModel instance rather than StoreModelRef.
		/// </summary>
		public ShoppingCart ShoppingCart { get { return TORVALIX.Models.StoreModel.Instance.CurrentShoppingCart; } }

		private bool _showPreview = false;
		/// <summary>
		/// Written only by the constructor and SetBookPurchaseState; the private setter raises the
		/// change.
		/// </summary>
		public bool ShowPreview
		{
			get
			{
				return _showPreview;

			}
			private set
			{
				_showPreview = value;

				NotifyPropertyChanged(() => ShowPreview);
			}
		}

		/// <summary>
		/// Joins subjects with a bare comma, so "Fiction" and "Mystery" give "Fiction,Mystery".
		/// </summary>
		public string Subject
		{
			get
			{
				return string.Join(",", Book.Subjects.ToArray());

			}
		}

		/// <summary>
		/// Wraps each related book in a new StoreBookViewModel on every read, and returns null
		/// rather than an empty collection when there are none.
		/// </summary>
		public SafeObservableCollection<StoreBookViewModel> RelatedBooks
		{
			get
			{
				if (Book.RelatedBooks != null)
				{
					return new SafeObservableCollection<StoreBookViewModel>(
						from book in Book.RelatedBooks
						select new StoreBookViewModel(book)
					);	
				}

				return null;
			}
		}

		public string VideoType
		{
			get
			{
				return this.Book.ContainsVideo ? LocalStringExtension.Lookup("store_book_detail_available") : LocalStringExtension.Lookup("store_book_detail_unavailable");
			}
		}

		/// <summary>
		/// Built by NewPurchaseView when the purchase panel opens. Its change is raised by hand
		/// because the setter is a plain auto-property.
		/// </summary>
		public object PurchaseConfirmation { get; private set; }

		/// <summary>
		/// Returns null until the book's major details are loaded. An eBook starts with the
		/// adjustable-text badge and is then adjusted by its product attribute codes; any other
		/// type gets a physical badge plus one for its binding or disc. The list is rebuilt on
		/// every read.
		/// </summary>
		public List<FeatureListItem> Features
		{
			get
			{
				if (!Book.IsMajorsLoaded)
				{
					return null;
				}

				List<FeatureListItem> features = new List<FeatureListItem>();

				if (Book.BookDataTypeCode == BookDataTypeCode.EBOOK)
				{
					if (features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_adjustable")) == null)
					{
						features.Add(new FeatureListItem
						{
							Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_adjustable"),
							Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_formats_adjustable_description"),
							IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/adjustable_text.png"
						});
					}

					if (Book.ProductAttributes != null)
					{
						foreach (ProductAttribute pa in Book.ProductAttributes)
						{
							switch (pa.Code)
							{
								// Original layout is added once and the adjustable badge is
								// removed at the same time. Because attributes are read in order,
								// a later reflow code can bring adjustable back next to original
								// layout.
								case "TXT2PAGE":
								case "FROMPDF":

									if (features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_original_layout")) == null)
									{
										features.Add(new FeatureListItem
										{
											Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_original_layout"),
											Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_formats_original_description"),
											IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/original.png"
										});

										features.RemoveAll(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_adjustable"));
									}

									// Guided zoom is added for every FROMPDF code without a
									// duplicate check.
									if (pa.Code == "FROMPDF")
									{
										features.Add(new FeatureListItem()
										{
											Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_guided_zoom"),
											Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_features_feature2_description"),
											IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/guided_zoom.png"
										});
									}
									
									break;

                                // Re-adds adjustable text only when it is missing, which matters
                                // only after an original-layout code has removed it.
                                case "FROMEPUB":
                                case "TXTREFLOW":

									if (features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_adjustable")) == null)
									{
										features.Add(new FeatureListItem
										{
											Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_adjustable"),
											Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_formats_adjustable_description"),
											IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/adjustable_text.png"
										});
									}

									break;

								// Full colour is added per IMG4COLOR code without a duplicate
								// check, and it feeds the children's badge test after the loop.
								case "IMG4COLOR":
									features.Add(new FeatureListItem()
									{
										Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_full_color"),
										Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_features_feature1_description"),
										IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/fullcolor.png"
									});

									break;

								case "ANIGRAPH":
								case "ANI":
								case "AUDSTUDIO":

									if (features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_human_read")) == null)
									{
										features.Add(new FeatureListItem()
										{
											Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_human_read"),
											Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_features_feature5_description"),
											IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/human_audio.png"
										});
									}

									break;

								// Computer-read audio is added only when no human-read code
								// appears anywhere in the attributes, whatever the order of codes.
								case "TXTSP":
									if (Book.ProductAttributes.Where(pa1 => pa1.Code == "ANIGRAPH" || pa1.Code == "ANI" || pa1.Code == "AUDSTUDIO").Count() == 0)
									{
										features.Add(new FeatureListItem()
										{
											Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_computer_read"),
											Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_features_feature6_description"),
											IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/computer_audio.png"
										});
									}

									break;

								case "INTACT":
								case "INTACTCMP":

									if (features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_interactive")) == null)
									{
										features.Add(new FeatureListItem()
										{
											Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_interactive"),
											Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_features_feature8_description"),
											IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/interactive.png"
										});
									}

									break;

								case "AUDSOUND":
								case "AUDSUPLMT":
								case "MUSICNOTE":

									if (features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_sound_effects")) == null)
									{
										features.Add(new FeatureListItem()
										{
											Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_sound_effects"),
											Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_features_feature7_description"),
											IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/sound_effects.png"
										});
									}
									break;

								case "VID":
								case "VIDEMBED":
								case "VIDEXTRA":
								case "VIDOTHER":

									if (features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_video")) == null)
									{
										features.Add(new FeatureListItem()
										{
											Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_video"),
											Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_features_feature3_description"),
											IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/video.png"
										});
									}
									break;
							}
						}

						if (features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_adjustable")) == null)
						{
							if (features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_original_layout")) == null)
							{
								features.Insert(0, new FeatureListItem()
								{
									Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_unpredictable"),
									Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_formats_unpredictable_description"),
									IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/unpredictable.png"
								});
							}
						}

						// A children's badge is appended when full colour appears together with
						// video, sound effects or interactive; for example, IMG4COLOR plus VID
						// gives full colour, video and then children's.
						if (features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_full_color")) != null)
						{
							if (features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_video")) != null ||
								 features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_sound_effects")) != null ||
								 features.FirstOrDefault(f => f.Title == TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_interactive")) != null)
							{
								features.Add(new FeatureListItem()
								{
									Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_children"),
									Description = TORVALIX.Globalization.LocalizedStrings.Lookup("tour_features_feature4_description"),
									IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/childrens.png"
								});
							}
						}
					}
				}
				else
				{
					// Every non-eBook gets the physical badge first. The switch then adds one more
					// only for TEXTBOOK, HARDBACK or CD, so magazines and newspapers show physical
					// alone.
					features.Add(new FeatureListItem()
					{
						Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_physical"),
						Description = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_physical_description"),
						IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/physical.png"
					});

					switch (Book.BookDataTypeCode)
					{
						case BookDataTypeCode.TEXTBOOK:
							features.Add(new FeatureListItem()
							{
								Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_paperback"),
								Description = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_paperback_description"),
								IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/paperback.png"
							});
							break;

						case BookDataTypeCode.HARDBACK:
							features.Add(new FeatureListItem()
							{
								Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_hardback"),
								Description = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_hardback_description"),
								IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/hardback.png"
							});
							break;

						case BookDataTypeCode.CD:
							features.Add(new FeatureListItem()
							{
								Title = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_disc"),
								Description = TORVALIX.Globalization.LocalizedStrings.Lookup("store_book_feature_disc_description"),
								IconSource = "/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/disc.png"
							});
							break;
					}
				}

				if (features.Count == 0)
				{
					return null;
				}

				return features;
			}
		}

		/// <summary>
		/// Shown only for library books that are local-only and not pre-ordered. A book counts as
		/// local-only when it is not downloadable and has a vault record for its ISBN, or when
		/// LibraryCache holds its file path. A vault record with transaction type "PRE" hides the
		/// button.
		/// </summary>
		public Visibility TrashButtonVisibility
		{
			get
			{
				var libraryBook = this.Book as LibraryBook;

				if( libraryBook == null )
					return Visibility.Collapsed;

				var bookIsLocalOnly = !IsAvailableForDownload && LibraryModelRef.BookVaultBooks.Any( b => b.ISBN == this.Book.Isbn );

				if( bookIsLocalOnly == false )
				{
					bookIsLocalOnly = TORVALIX.Data.LibraryCache.Instance.Cache.ContainsKey( libraryBook.FilePath );
				}

				var isPreOrdered = LibraryModelRef.BookVaultBooks.Any( b => b.ISBN == libraryBook.Isbn && b.TransactionType == "PRE" );

				if( bookIsLocalOnly == false || isPreOrdered == true )
					return Visibility.Collapsed;

				return Visibility.Visible;
			}
		}

		/// <summary>
		/// Visible only for an on-loan library book whose expiration is set and still in the
		/// future; an expired or open-ended loan hides it.
		/// </summary>
		public Visibility EarlyReturnVisibility
		{
			get
			{
			    var libraryBook = this.Book as LibraryBook;

				if( libraryBook == null )
					return Visibility.Collapsed;

				if( libraryBook.BookTransaction == BookTransaction.OnLoan )
				{
					var bookAlreadyExpired = libraryBook.OnLoanExpiration != null && libraryBook.OnLoanExpiration > DateTime.Now;

					if( bookAlreadyExpired == true )
						return Visibility.Visible;
				}

				return Visibility.Collapsed;
		    }
		}

		public Visibility LoanerDaysLeftMessageVisibility
		{
			get
			{
				var libraryBook = this.Book as LibraryBook;

				if( libraryBook == null )
					return Visibility.Collapsed;

				if( libraryBook.BookTransaction == BookTransaction.OnLoan )
					return Visibility.Visible;

				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Expects Book to be a LibraryBook with a loan expiration, and returns an empty string
		/// when there is none.
		/// </summary>
		public string LoanerDaysLeftMessage
		{
			get
			{
				var libraryBook = this.Book as LibraryBook;
				if( libraryBook.OnLoanExpiration != null && libraryBook.OnLoanExpiration != null)
				{
					// Days are rounded up: 2.3 days left shows 3 days. Zero or negative shows the
					// expired text.
					double DaysLeft = Math.Ceiling(libraryBook.OnLoanExpiration.Value.Subtract( DateTime.Now ).TotalDays);

					if(DaysLeft == 1)
					{

						// With one rounded day left the text switches to hours, also rounded up:
						// 0.4 days gives 9.6 hours, shown as 10.
						var HoursLeft = Math.Ceiling(libraryBook.OnLoanExpiration.Value.Subtract(DateTime.Now).TotalDays *24);
						return HoursLeft.ToString() + " " + LocalizedStrings.Lookup("transaction_type_on_loan_hours").ToUpper();
					}
					else if(DaysLeft > 0)
					{
						return DaysLeft.ToString() + " " + LocalizedStrings.Lookup("transaction_type_on_loan").ToUpper();
					}
					else
					{
						return LocalizedStrings.Lookup("transaction_type_on_loan_expired").ToUpper();
					}

				}

				return "";
			}
		}

		/// <summary>
		/// Parental controls apply only when the setting is on and a PIN is stored. The buy and
		/// preview actions prompt for the PIN only in that case.
		/// </summary>
		public bool IsParentControlsEnabled
		{
			get
			{
				return (UserSettings.Instance.EnableParentalControl
				             && !string.IsNullOrEmpty(UserSettings.Instance.ParentalControlPin));
			}
		}
        #region Constructors
		/// <summary>
		/// Wires each command to its private action. Subscriptions and state changes wait for
		/// Initialize and Load.
		/// </summary>
		public BookDetailViewModel()
		{
			_eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
			BuyBookCommand = new RelayCommand((object param) => 
			{ 
				 BuyBookAction();     
			});

			BuyPreviewCommand = new RelayCommand((object param) =>
			{
				BuyPreviewAction();
			});

			AlreadyPurchasedDownloadCommand = new RelayCommand((object param) =>
			{
				AlreadyPurchasedAction();
			});

			DeleteCommand = new RelayCommand((object param) =>
			{
				DeleteAction();
			});

			EarlyReturnCommand = new RelayCommand((object param) => 
			{
				EarlyReturnAction();
			});

			CartButtonLoadedCommand = new RelayCommand((object param) => 
			{
				// A parameter that is not a Button sets the field to null, which returns
				// CartOffset to the origin.
				_cartButton = param as Button;
			});

			ShoppingCartCommand = new RelayCommand((object param) => 
			{
				DialogViewModelRef.Navigate(new NavigationItem<ShoppingCartView>(new object()));
			});

			// The type test also rejects null, so clicking anything other than a
			// StoreBookViewModel does nothing.
			RelatedBookClickedCommand = new RelayCommand((object bookViewModel) => 
			{ 
				StoreBookViewModel BVM = bookViewModel as StoreBookViewModel;
				if (BVM is StoreBookViewModel)
				{
					DialogViewModelRef.Navigate(new NavigationItem<BookDetailView>(BVM.Book));
				}
			});

			ToggleDetailsCommand = new RelayCommand((object param) => 
			{
				ToggleDetailsAction();
			});

			ToggleFeaturedReviewCommand = new RelayCommand((object param) =>
			{
				ToggleFeaturedReviewAction();
			});

			DownloadBookCommand = new RelayCommand((object param) => 
			{
				DownloadBookAction();
			});

			ShowPreview = false;
		}

		/// <summary>
		/// Order matters here. The cart handler and the initial states come first, and the details
		/// handler is attached before the request, so that an immediate answer from the model is
		/// not missed.
		/// </summary>
		public override void Initialize()
		{
			if (_isInitialized)
				return;

			_isInitialized = true;

			base.Initialize();

			StoreModelRef.AddBookToCartCompleted += OnAddToCartComplete;
			
			// The dialog starts in FewerDetails and Loading, and stays in Loading until
			// BookDetailsRetrieved finds detail available.
			NotifyStateChanged(BookDetailStates.FewerDetails, true);
			NotifyStateChanged(LoadingStates.Loading, true);

			// Details are requested only when Book is already set, so a Load with a book must come
			// before Initialize for this to run.
			StoreModelRef.BookDetailsRetrieved += BookDetailsRetrieved;

			// Asked once subscribed: the model answers at once for a book it already holds.
			if (Book != null)
			    StoreModelRef.LoadBookDetailsAsync(Book);
		}

		/// <summary>
		/// Expects an object array whose first element is the Book and whose optional second
		/// element is the "IsNavigatingFromShoppingCart" marker. Any other parameter leaves Book
		/// unchanged. Load also clears _isBookDetailsLoaded for a fresh load.
		/// </summary>
		public override void Load(object parameters)
		{
			base.Load(parameters);

			_isBookDetailsLoaded = false;
			
			object[] parms = parameters as object[];

			if (parms != null)
			{
				this.Book = (parms[0] as Book);
				_originalBook = this.Book;

				// A non-eBook book gets a default format labelled with its own Format; an eBook
				// keeps the "eBook" default.
				if (Book.BookDataTypeCode != BookDataTypeCode.EBOOK)
				{
					_defaultFomat = new AlternateFormat() { RawFormat = this.Book.Format };
				}

				// Writing the field instead of the property skips InvalidateCurrentFormat, so Book
				// is not swapped while loading.
				_currentFormat = _defaultFomat;

				// A leading 'P' is stripped from the ISBN before details are requested, so
				// "P978..." becomes "978..." and matches the ISBN in the store's reply.
				if (!string.IsNullOrEmpty(Book.Isbn) && Book.Isbn[0] == 'P')
				{
					Book.Isbn = Book.Isbn.Substring(1);

				}

				if (parms.Count() > 1)
				{
					if (object.Equals(parms[1], "IsNavigatingFromShoppingCart"))
					{
						_isNavigatingFromShoppingCart = true;
					}
				}
			}
			if (Book != null)
			{
			    // Watches this Book instance for AlternateFormats arriving. Release removes the
			    // handler from whatever Book holds at that time.
			    Book.PropertyChanged += OnBookPropertyChanged;
			}
		}

		/// <summary>
		/// Undoes what Initialize and Load attached: the store model events, the lazily created
		/// book client handler and the book's PropertyChanged handler.
		/// </summary>
		public override void Release()
		{
			base.Release();

			StoreModelRef.BookDetailsRetrieved -= BookDetailsRetrieved;
			StoreModelRef.AddBookToCartCompleted -= OnAddToCartComplete;

			if (_bookClient != null)
			{
				_bookClient.LoadFromMajorsCompleted -= OnLoadFromMajorsCompleted;
			}

			if (Book != null)
			{
			    Book.PropertyChanged -= OnBookPropertyChanged;
			}
		}

        #endregion

		/// <summary>
		/// Returns the panel from the purchase view to the plain details state.
		/// </summary>
		public void CancelPurchase()
		{
			NotifyStateChanged(BookPurchaseStates.Details, true);
		}

		/// <summary>
		/// After the sound, the panel shows already-purchased with the cart overlay, then the
		/// dialog closes and the library view opens.
		/// </summary>
		public void PurchaseCompleted()
		{
			//notify the App tht we have bought a book
			SoundHelper.PlayNotify();
			
			this.NotifyStateChanged(BookPurchaseStates.AlreadyPurchased, true);
			this.NotifyStateChanged(ShoppingCartStates.CartOverlayVisible, true);

            DialogViewModelRef.CloseCommand.Execute(null);
            ApplicationModelRef.Navigation.Navigate(new NavigationItem<Library.LibraryView>());
		}

		/// <summary>
		/// Marks details as loaded, then handles only the reply whose ISBN matches the shown book.
		/// </summary>
		private void BookDetailsRetrieved(object sender, BookDetailsEventArgs e)
		{
			_isBookDetailsLoaded = true;

			if (Book.Isbn == e.Book.Isbn)
			{
				// Detaching on the first match means later detail replies, for this or any other
				// book, are ignored by this instance.
				this.StoreModelRef.BookDetailsRetrieved -= BookDetailsRetrieved;

				// A library book stays: Delete, Early return and Download act on it. It takes the
				// store's price, which its purchase state reads (a price-0 library book is not sold).
				// The default format goes back to _originalBook, so it takes the details too.
				if (!(Book is LibraryBook))
					this.Book = _originalBook = e.Book;
				else
				{
					Book.Price = e.Book.Price;
					Book.Currency = e.Book.Currency;
				}
				
				// Reads the price after the swap, so for store books the default format shows the
				// detailed book's selling price.
				_defaultFomat.Price = Book.UserSellingPrice;
				_defaultFomat.UserSellingPriceString = Book.UserSellingPriceString;

				// If the store still has no detail for the book, the Loading state stays on.
				if (Book.IsDetailAvailable)
				{
					NotifyStateChanged(LoadingStates.Ready, true);
				}
				else
				{
					NotifyStateChanged(LoadingStates.Loading, true);
				}

				// Every getter derived from Book is re-raised here, because they compute on read
				// and have no change events of their own.
				NotifyPropertyChanged(() => Book);

				NotifyPropertyChanged(() => Features);

				NotifyPropertyChanged(() => IsBookReviewed);

				NotifyPropertyChanged(() => HasRelatedBooks);

				NotifyPropertyChanged(() => RelatedBooks);

				NotifyPropertyChanged(() => FeaturedReview);

				NotifyPropertyChanged(() => Reviews);

				NotifyPropertyChanged(() => AverageRating);

				NotifyPropertyChanged(() => AvailableFormats);

				NotifyPropertyChanged(() => CurrentFormat);

				NotifyPropertyChanged(() => IsPromotionMessageVisible);

				// Coming from the shopping cart, the buy button and purchase state stay as they
				// were.
				if (!_isNavigatingFromShoppingCart)
				{
					this.BuyButtonVisibility = Visibility.Visible;
					SetBookPurchaseState();

					// Any non-empty description other than "available", compared
					// case-insensitively, shows the availability panel. This path only ever turns
					// it on.
					if (!string.IsNullOrEmpty(this.Book.ProductAvailabilityDescription) &&
						this.Book.ProductAvailabilityDescription.ToLower() != "available")
						this.ProductAvailabilityInfoVisibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// On error the message is shown and the overlay stays as BuyBookAction left it, still with
		/// the "adding" text. On success the cart count, message and positions are refreshed.
		/// </summary>
		private void OnAddToCartComplete(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				System.Windows.MessageBox.Show(e.Error.Message);
				return;
			}

			IsShoppingCartVisible = true;

			this._eventAggregator.Publish(new ShoppingCartUpdatedMessage());
			NotifyStateChanged(ShoppingCartStates.CartOverlayVisible, true);
			this.AddToCartMessage = TORVALIX.Globalization.LocalizedStrings.Lookup("store_shopping_cart_added");
			this.NotifyPropertyChanged(() => AddToCartMessage);
			NotifyPropertyChanged(() => ShoppingCartHasItems);
			NotifyPropertyChanged(() => ShoppingCartCount);
			NotifyPropertyChanged(() => CartOffset);
			NotifyPropertyChanged(() => MessageOffset);
		}

		/// <summary>
		/// Reacts only to AlternateFormats changes, over the same first five non-eBook formats as
		/// AvailableFormats. Formats with an included price refresh the list and cache their book;
		/// every other keyed format except the default gets a details request from the book
		/// service.
		/// </summary>
		private void OnBookPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "AlternateFormats" && Book.AlternateFormats != null)
			{
				List<AlternateFormat> alternateFormatsTake5 = Book.AlternateFormats.Where(a => a.BookDataType != BookDataTypeCode.EBOOK).Take(5).ToList();

				if (alternateFormatsTake5 == null)
				{
					return;
				}

				for (int i = 0; i < alternateFormatsTake5.Count; i++)
				{
					var alt = alternateFormatsTake5[i];
					if (alt != null && !string.IsNullOrEmpty(alt.PrimaryKey))
					{
						if (alt.IsPriceIncluded != null && (bool)alt.IsPriceIncluded)
						{
							NotifyPropertyChanged(() => AvailableFormats);
							// AlternateFormatBooks is indexed with the same position i as the
							// filtered list.
							if (Book.AlternateFormatBooks[i] != null)
							{
								if (!_bookDetails.ContainsKey(Book.AlternateFormatBooks[i].Isbn))
								{
									_bookDetails.Add(Book.AlternateFormatBooks[i].Isbn, Book.AlternateFormatBooks[i]);
								}
								// A cached priced format needs no service call. If the book at
								// position i is null, the code falls through and requests the
								// format's details instead.
								continue;
							}
						}

						// This is a reference comparison, so only the default format instance
						// itself is skipped.
						if (alt != _defaultFomat)
						{
							if (_bookClient == null)
							{
								_bookClient = new BookDataServiceClient();
								_bookClient.LoadFromMajorsCompleted += OnLoadFromMajorsCompleted;
							}

							// One asynchronous request goes out per format each time
							// AlternateFormats changes. The results arrive in
							// OnLoadFromMajorsCompleted.
							_bookClient.LoadFromMajorsAsync(alt.PrimaryKey);
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies cached details only. When the format is not cached yet, nothing happens here;
		/// OnLoadFromMajorsCompleted applies the details once they arrive, if that format is still
		/// selected.
		/// </summary>
		private void TryLoadBookDetails()
		{
			if (_bookDetails.ContainsKey(CurrentFormat.PrimaryKey))
			{
				LoadBookDetails(_bookDetails[CurrentFormat.PrimaryKey]);
				return;
			}
		}

		/// <summary>
		/// A reply with no book is ignored. Otherwise the book is cached, applied if its ISBN is
		/// the current format's key, and AvailableFormats is re-raised so a newly priced format can
		/// join the list.
		/// </summary>
		private void OnLoadFromMajorsCompleted(object sender, BTLoadBookEventArgs evArgs)
		{
			if (evArgs.Book != null)
			{
				// The first reply for an ISBN is kept; repeat replies are not cached again but can
				// still be applied below.
				if (!_bookDetails.ContainsKey(evArgs.Book.Isbn))
				{
					_bookDetails.Add(evArgs.Book.Isbn, evArgs.Book);
				}

				if (CurrentFormat != null && CurrentFormat.PrimaryKey == evArgs.Book.Isbn)
				{
					this.LoadBookDetails(evArgs.Book);
				}

				NotifyPropertyChanged(() => AvailableFormats);
			}
		}

		/// <summary>
		/// Works on a deep clone so that format edits never reach _originalBook, which
		/// InvalidateCurrentFormat restores when the default format is chosen again.
		/// </summary>
		private void LoadBookDetails(Book book)
		{
			// The clone goes through BinaryFormatter, so Book and everything it references must be
			// serializable for this to succeed.
			this.Book = BookDetailViewModel.DeepClone<Book>(this.Book);

			if (CurrentFormat != null)
			{
				Book.Format = CurrentFormat.RawFormat;
				Book.BookDataTypeCode = CurrentFormat.BookDataType;
			}

			if (book != null)
			{
				if (book.PublishedDate.HasValue)
				{
					Book.PublishedDate = book.PublishedDate;
				}

				// The final Price is CurrentFormat.Price, assigned further down, so this value
				// does not last past the end of the block.
				if (book.Price != 0)
				{
					Book.Price = book.UserSellingPrice;
				}

				Book.Isbn = book.Isbn;
				Book.Pages = book.Pages;
				Book.Publisher = book.Publisher;
				Book.PublishedDate = book.PublishedDate;
				Book.BookSourceType = book.BookSourceType;
				Book.Pages = book.Pages;
				Book.ProductTSN = book.ProductTSN;
				// CurrentFormat is used here without a check. Both callers only get here with a
				// current format set.
				Book.Format = CurrentFormat.RawFormat;
				Book.BookDataTypeCode = CurrentFormat.BookDataType;
				Book.CanAddToCart = book.CanAddToCart;

				Book.ProductAvailability = book.ProductAvailability;
				Book.ProductAvailabilityInfo = book.ProductAvailabilityInfo;
				Book.ProductAvailabilityDescription = book.ProductAvailabilityDescription;
				Book.ProductBackOrder = book.ProductBackOrder;
				Book.ProductBuyNow = book.ProductBuyNow;
				Book.ProductInStock = book.ProductInStock;
				Book.ProductPreOrder = book.ProductPreOrder;

				//risk codes
				Book.IsCPSIAWarning = book.IsCPSIAWarning;
				Book.CPSIAWarning = book.CPSIAWarning;
				Book.CPSIA_WarningCode = book.CPSIA_WarningCode;
				Book.CPSIA_WarningAge = book.CPSIA_WarningAge;
				Book.CPSIA_WarningShortDesc = book.CPSIA_WarningShortDesc;
				Book.CPSIA_WarningLongDesc = book.CPSIA_WarningLongDesc;
				Book.CPSIA_WarningHtmlDesc = book.CPSIA_WarningHtmlDesc;
				// The price comes from the format, which AvailableFormats filled from the promo
				// calculation or the cached book.
				Book.Price = CurrentFormat.Price;

				if (!string.IsNullOrWhiteSpace(book.Publisher))
				{
					Book.Publisher = book.Publisher;
				}
				if (!string.IsNullOrWhiteSpace(book.Isbn))
				{
					Book.Isbn = book.Isbn;

					// Resetting the cover before loading it makes the image follow the alternate
					// format's ISBN.
					Book.FrontCoverReset();
					Book.LoadFrontCover();
				}

				Book.ProductEditionCode = book.ProductEditionCode;
				Book.ProductEditionValue = book.ProductEditionValue;
			}

			// Unlike BookDetailsRetrieved, this turns the availability panel off again when the
			// new format is available.
			if (!string.IsNullOrEmpty(this.Book.ProductAvailabilityDescription) &&
				this.Book.ProductAvailabilityDescription.ToLower() != "available")
				this.ProductAvailabilityInfoVisibility = Visibility.Visible;
			else
				this.ProductAvailabilityInfoVisibility = Visibility.Collapsed;

			if (CurrentFormat != null)
			{
				// Hardback and textbook formats return the panel to Details, where BuyBookAction
				// adds them to the cart.
				if (CurrentFormat.BookDataType == BookDataTypeCode.HARDBACK ||
					CurrentFormat.BookDataType == BookDataTypeCode.TEXTBOOK)
				{
					NotifyStateChanged(BookPurchaseStates.Details, true);
				}
			}

			NotifyPropertyChanged(() => Book);
		}

		/// <summary>
		/// Deferred to the end of the message loop, after the format change has been raised. A
		/// keyed physical format loads cached details; anything else restores the original book.
		/// The format is then stamped onto Book, and the availability panel and purchase state are
		/// recomputed.
		/// </summary>
		private void InvalidateCurrentFormat()
		{
			Execute.EndOfMessageLoop(() =>
			 {
				 if (CurrentFormat != null && !string.IsNullOrEmpty(CurrentFormat.PrimaryKey) && CurrentFormat.BookDataType != BookDataTypeCode.EBOOK && CurrentFormat.BookDataType != BookDataTypeCode.EPUB)
				 {
					 // When no details are cached, Book stays as it is and only gets the format
					 // and type stamped on it below.
					 TryLoadBookDetails();
					 NotifyStateChanged(BookPurchaseStates.Details, true);
				 }
				 else
				 {
					 // The restored instance is _originalBook itself, so stamping the format below
					 // changes that shared object too.
					 Book = _originalBook;
				 }

				 if (CurrentFormat != null)
				 {
					 Book.Format = CurrentFormat.RawFormat;
					 Book.BookDataTypeCode = CurrentFormat.BookDataType;
				 }

				 NotifyPropertyChanged(() => Book);

				if (!string.IsNullOrEmpty(this.Book.ProductAvailabilityDescription) &&
					this.Book.ProductAvailabilityDescription.ToLower() != "available")
					this.ProductAvailabilityInfoVisibility = Visibility.Visible;
				else
					this.ProductAvailabilityInfoVisibility = Visibility.Collapsed;

				 SetBookPurchaseState();
			 });
		}

		/// <summary>
		/// Does nothing without a current format or a successful login. Physical formats go to the
		/// cart; other formats open the purchase view.
		/// </summary>
		private void BuyBookAction()
		{
			if (CurrentFormat != null)
			{
				if (!SilentLogin())
				{
					return;
				}

				// With parental controls off, pin is the stored PIN, so the comparison always
				// passes. With them on, the user is prompted; an empty answer does nothing, and a
				// wrong one shows an alert.
				String pin = IsParentControlsEnabled  ? MessageDialog.AlertForPin(LocalizedStrings.Lookup("advanced_settings_pin_enter_prompt")) : UserSettings.Instance.ParentalControlPin;
				if (pin == UserSettings.Instance.ParentalControlPin)
				{
					if (CurrentFormat.BookDataType == BookDataTypeCode.HARDBACK || CurrentFormat.BookDataType == BookDataTypeCode.TEXTBOOK)
					{
						this.AddToCartMessage = TORVALIX.Globalization.LocalizedStrings.Lookup("store_shopping_cart_adding");
						this.NotifyPropertyChanged(() => AddToCartMessage);
						NotifyPropertyChanged(() => ShoppingCartHasItems);
						NotifyPropertyChanged(() => ShoppingCartCount);
						NotifyPropertyChanged(() => CartOffset);
						NotifyPropertyChanged(() => MessageOffset);

						NotifyStateChanged(ShoppingCartStates.CartOverlayVisible, true);
						this.StoreModelRef.AddBookToCart(Book);
					}
					else
					{
						this.PurchaseConfirmation = NewPurchaseView(Book);
						NotifyPropertyChanged(() => PurchaseConfirmation);
						NotifyStateChanged(BookPurchaseStates.Purchase, true);
					}
				}
				else if (!string.IsNullOrEmpty(pin))
				{
					MessageDialog.Alert(TORVALIX.Globalization.LocalizedStrings.Lookup("advanced_settings_pin_wrong"));
				}
			}
		}

		/// <summary>
		/// The PIN check happens on the UI thread. After that the dialog shows Busy while a
		/// background worker logs in and requests the preview.
		/// </summary>
		private void BuyPreviewAction()
		{
			//ask for pin
			
			String pin = IsParentControlsEnabled ? MessageDialog.AlertForPin(LocalizedStrings.Lookup("advanced_settings_pin_enter_prompt")) : UserSettings.Instance.ParentalControlPin;
			if (pin == UserSettings.Instance.ParentalControlPin)
			{
				NotifyStateChanged(LoadingStates.Busy, true);

				// SilentLogin and the preview request run off the UI thread. The result is handled
				// back on the UI thread through Execute.OnUIThread.
				BackgroundWorker bw = new BackgroundWorker();
				bw.DoWork += delegate
					{
						if (!SilentLogin())
						{
							NotifyStateChanged(LoadingStates.Ready, true);
							return;
						}

						PurchaseRequest request = this.StoreModelRef.Preview(Book);

						Execute.OnUIThread(() =>
						{
							NotifyStateChanged(LoadingStates.Ready, true);

							// An error and an OK-with-comment answer are treated the same way: the
							// message is shown and the dialog stays open.
							if (request.Response.IsError || request.Response.IsOkButHasComment)
							{
								TORVALIX.Windows.Controls.MessageDialog.Alert(request.Response.ErrorMessage);
								return;
							}

							DialogViewModelRef.CloseCommand.Execute(null);
						    ApplicationModelRef.Navigation.Navigate(new NavigationItem<Library.LibraryView>());
						});
					};

				bw.RunWorkerAsync();
			}
			else if (!string.IsNullOrEmpty(pin))
			{
				MessageDialog.Alert(TORVALIX.Globalization.LocalizedStrings.Lookup("advanced_settings_pin_wrong"));
			}
		}

		private void AlreadyPurchasedAction()
		{
			// By ISBN, so a LibraryBook shown here is found in the vault as well as a StoreBook.
			LibraryModelRef.Add(this.Book.Isbn);

			// Navigating to the library is skipped when ApplicationModelRef is not set; the add
			// still happens.
			if (ApplicationModelRef != null)
			{
			    ApplicationModelRef.Navigation.Navigate(new NavigationItem<Library.LibraryView>());
			}
		}

		/// <summary>
		/// Acts only on library books. An active or open-ended loan first offers early return, and
		/// declining it falls through to the normal delete prompt. The prompt's title depends on
		/// IsLocal; its message distinguishes a local unarchived copy, an archived local copy and
		/// an online-only book.
		/// </summary>
		private void DeleteAction()
		{
		    var libraryBook = this.Book as LibraryBook;

			if( libraryBook == null)
			{
				return;
			}

			var canDeleteLocalOnly = libraryBook.IsLocal && !libraryBook.IsArchived;
			var canRestore = libraryBook.IsLocal && libraryBook.IsArchived;

			// A loan whose expiration has passed skips the early-return prompt and goes straight
			// to the normal delete.
			if (libraryBook.BookTransaction == BookTransaction.OnLoan)
			{
				if (libraryBook.OnLoanExpiration == null || libraryBook.OnLoanExpiration > DateTime.Now)
				{
					string title = LocalStringExtension.Lookup("early_return_title");
					string message = String.Format(LocalStringExtension.Lookup("early_return_message"), libraryBook.Title);
					
					if (MessageDialogRef.AlertYesNo(title, message))
					{
						LibraryModelRef.Delete(libraryBook);

						// For an archived local copy, Delete is called a second time. A ReturnCode
						// of 110 from that call is shown as an error.
						if (canRestore)
						{
							DeleteBookResult result = LibraryModelRef.Delete(libraryBook);
							if ((result != null) && (result.ReturnCode == 110))
							{
								TORVALIX.Windows.Controls.MessageDialog.Alert(string.Format("Error attempting to execute an early return.  Error: {0}", result.Message));
							}
						}

						DialogViewModelRef.CloseCommand.Execute(null);

						return;
					}
				}
			}

			String title2 = LocalStringExtension.Lookup(libraryBook.IsLocal ? "library_book_delete_local" : "library_book_delete_online");
			string message2 = "";

            if (canDeleteLocalOnly)
            {
                message2 = LocalStringExtension.Lookup("library_book_remove_personal");
            }
            else
            {
			    message2 = LocalStringExtension.Lookup(canRestore ? "library_book_remove_local_copy" : "library_book_remove_permanently");
            }

			if (MessageDialogRef.AlertYesNo(title2, message2))
			{
				LibraryModelRef.Delete(libraryBook);

				DialogViewModelRef.CloseCommand.Execute(null);
			}
		}

		/// <summary>
		/// Same early-return flow as DeleteAction without the loan checks. Delete runs once, and a
		/// second time for an archived local copy, each result checked for return code 110. Any
		/// exception is shown in an alert.
		/// </summary>
		private void EarlyReturnAction()
		{
			try
			{
				var libraryBook = this.Book as LibraryBook;

				if (libraryBook == null)
				{
					return;
				}

				var canRestore = libraryBook.IsLocal && libraryBook.IsArchived;
				string title = LocalStringExtension.Lookup("early_return_title");
				string message = string.Format(LocalStringExtension.Lookup("early_return_message"), libraryBook.Title);

				if (MessageDialogRef.AlertYesNo(title, message))
				{
					DeleteBookResult result = LibraryModelRef.Delete(libraryBook);

					if ((result != null) && (result.ReturnCode == 110))
					{
						TORVALIX.Windows.Controls.MessageDialog.Alert(string.Format("Error attempting to execute an early return.  Error: {0}", result.Message));
					}

					if (canRestore)
					{
						result = LibraryModelRef.Delete(libraryBook);

						if ((result != null) && (result.ReturnCode == 110))
						{
							TORVALIX.Windows.Controls.MessageDialog.Alert(string.Format("Error attempting to execute an early return.  Error: {0}", result.Message));
						}
					}

					DialogViewModelRef.CloseCommand.Execute(null);
				}
			}
			catch (Exception ex)
			{
				TORVALIX.Windows.Controls.MessageDialog.Alert(string.Format("Error attempting to execute an early return.  Error: {0}", ex.Message));
			}
		}

		/// <summary>
		/// Acts only on StoreBook instances. Non-manual sources are restored from the store.
		/// Manual-source books are re-added as a FreeBook built from their fields, and either path
		/// closes the dialog and opens the library. Other Book types do nothing.
		/// </summary>
		private void DownloadBookAction()
		{
			StoreBook libraryBook = this.Book as StoreBook;

			if (libraryBook != null && libraryBook.ProductSource != ProductSource.Manual)
			{
				LibraryModelRef.Restore(libraryBook);
				NotifyStateChanged(BookPurchaseStates.AlreadyPurchased, true);

                DialogViewModelRef.CloseCommand.Execute(null);
                ApplicationModelRef.Navigation.Navigate(new NavigationItem<Library.LibraryView>());
			}
			else if (libraryBook != null)
			{
				// The Authors list gets one Author built from the single Author string, so several
				// authors joined in that string stay as one name.
				FreeBook fb = new FreeBook()
				{
					Isbn13 = libraryBook.Isbn13,
					Isbn = libraryBook.Isbn,
					PhysicalISBN = libraryBook.PhysicalISBN,
					DownloadUri = libraryBook.DownloadUri,
					FrontCover = libraryBook.FrontCover,
					FrontCoverSize = libraryBook.FrontCoverSize,
					Author = libraryBook.Author,
					Authors = new List<Author>() { new Author() { Name = libraryBook.Author } },
					BookSourceType = libraryBook.BookSourceType,
					BookDataTypeCode = libraryBook.BookDataTypeCode,
					CanAddToCart = libraryBook.CanAddToCart,
					Format = libraryBook.Format,
					Language = libraryBook.Language,
					Publisher = libraryBook.Publisher,
					Source = libraryBook.Source,
					Summary = libraryBook.Summary,
					Title = libraryBook.Title
				};

				LibraryModelRef.Add(fb);

                DialogViewModelRef.CloseCommand.Execute(null);
                ApplicationModelRef.Navigation.Navigate(new NavigationItem<Library.LibraryView>());
			}
		}

		private BookDetailStates _currentDetailState;
		/// <summary>
		/// Flips between the two states and raises the new one. The field's default, FewerDetails,
		/// matches the state raised by Initialize.
		/// </summary>
		private void ToggleDetailsAction()
		{
			_currentDetailState = (_currentDetailState == BookDetailStates.FewerDetails) ? BookDetailStates.MoreDetails : BookDetailStates.FewerDetails; 
			NotifyStateChanged(_currentDetailState, true);
		}

		private FeaturedReviewStates _currentFeatureReviewState = FeaturedReviewStates.Truncated;
		/// <summary>
		/// Starts from Truncated, so the first toggle expands the featured review.
		/// </summary>
		private void ToggleFeaturedReviewAction()
		{
			_currentFeatureReviewState = (_currentFeatureReviewState == FeaturedReviewStates.Truncated) ? FeaturedReviewStates.Expanded : FeaturedReviewStates.Truncated;
			NotifyStateChanged(_currentFeatureReviewState, true);
		}

		private ICommand _shoppingCartCommand;
		public ICommand ShoppingCartCommand 
		{
			get
			{
				return this._shoppingCartCommand;
			}
			private set
			{
				this._shoppingCartCommand = value;
			}
		}

		private ICommand _relatedBookClickedCommand;
		public ICommand RelatedBookClickedCommand
		{
			get
			{
				return this._relatedBookClickedCommand;
			}
			private set { this._relatedBookClickedCommand = value; }
		}

		private ICommand _toggleDetailsCommand;
		public ICommand ToggleDetailsCommand
		{
			get
			{
				return this._toggleDetailsCommand;
			}
			private set { this._toggleDetailsCommand = value; }
		}

		private ICommand _toggleFeaturedReviewCommand;
		public ICommand ToggleFeaturedReviewCommand
		{
			get
			{
				return this._toggleFeaturedReviewCommand;
			}
			private set { this._toggleFeaturedReviewCommand = value; }
		}

		private ICommand _buyBookCommand;
		public ICommand BuyBookCommand
		{
			get
			{
				return this._buyBookCommand;
			}
			private set
			{
				this._buyBookCommand = value;
			}
		}

		private ICommand _buyPreviewCommand;
		public ICommand BuyPreviewCommand
		{
			get
			{
				return this._buyPreviewCommand;
			}
			private set
			{
				this._buyPreviewCommand = value;
			}
		}

		private ICommand _alreadyPurchasedDownloadCommand;
		public ICommand AlreadyPurchasedDownloadCommand
		{
			get
			{
				return this._alreadyPurchasedDownloadCommand;
			}
			private set
			{
				this._alreadyPurchasedDownloadCommand = value;
			}
		}

		private ICommand _deleteCommand;
		public ICommand DeleteCommand
		{
			get 
			{
				return this._deleteCommand;
			}
			private set
			{
				this._deleteCommand = value;
			}
		}

		private ICommand _earlyReturnCommand;
		public ICommand EarlyReturnCommand 
		{
			get
			{
				return this._earlyReturnCommand;
			}
			private set
			{
				this._earlyReturnCommand = value;
			}
		}

		private ICommand _cartButtonLoadedCommand;
		public ICommand CartButtonLoadedCommand
		{
			get
			{
				return this._cartButtonLoadedCommand;
			}
			private set { this._cartButtonLoadedCommand = value; }
		}

		private ICommand _downloadBookCommand;
		public ICommand DownloadBookCommand
		{
			get
			{
				return this._downloadBookCommand;
			}
			private set
			{
				this._downloadBookCommand = value;
			}
		}

		/// <summary>
		/// Builds a new RelayCommand on each read; it opens the quality guide inside the dialog.
		/// </summary>
		public ICommand QualityGuideCommand 
		{
			get 
			{
				return new RelayCommand((param) =>
				{
					DialogViewModelRef.Navigate(new NavigationItem<QualityGuideView>());
				});
			}
		}

		/// <summary>
		/// Returns true at once when the services proxy is used or the user is already logged in.
		/// Otherwise it tries one login with the current user and reports the result by checking
		/// the login state again.
		/// </summary>
		private bool SilentLogin()
		{
			// With the proxy in use no login is attempted; SetBookPurchaseState also leaves the
			// purchase state untouched in that case.
			if (TORVALIX.Configuration.Platform.Instance.MirevexServicesUrls.UseMirevexServicesProxy)
				return true;

			if (!TORVALIX.Security.LoginHelper.Instance.IsBTLoggedIn)
			{
				try
				{
					TORVALIX.Models.AuthenticationModel.Current.Login(TORVALIX.Models.AuthenticationModel.Current.CurrentUser);

				}
				catch (Exception ex)
				{
					var error = ex;

					Execute.OnUIThread(() => (System.Windows.Application.Current as TORVALIX.Windows.Controls.IMirevexApplication).Alert(error.Message));
				}

				// A failed login, thrown or not, returns false, and the callers then abandon the
				// action.
				if (!TORVALIX.Security.LoginHelper.Instance.IsBTLoggedIn)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Only product type id 2 counts as a sample.
		/// </summary>
		private bool IsSample(int productTypeId)
		{
			return (productTypeId == 2);
		}

		/// <summary>
		/// Only the transaction type "LND" counts as a loan.
		/// </summary>
		private bool IsLoaner(string transactionType)
		{
			return transactionType == "LND";
		}

		/// <summary>
		/// Runs ordered checks where the first match wins. Missing library data or the proxy leaves
		/// the state as it is. Then the order is: logged out or hidden shopping → NotAvailable;
		/// credit-card dialog → Purchase; no usable ISBN or unsellable library book, or offline →
		/// NotAvailable; owned → AlreadyPurchased or DownloadImmediately; manual store book →
		/// DownloadImmediately; otherwise the preview flag is decided.
		/// </summary>
		private void SetBookPurchaseState()
		{
			// Both library lists must be loaded, because every later check queries them.
			if (this.LibraryModelRef.Books == null || this.LibraryModelRef.BookVaultBooks == null)
			{
				return;
			}

			if (TORVALIX.Configuration.Platform.Instance.MirevexServicesUrls.UseMirevexServicesProxy == true)
			{
				return;
			}

			if (!TORVALIX.Security.LoginHelper.Instance.IsBTLoggedIn)
			{
				NotifyStateChanged(BookPurchaseStates.NotAvailable, true);
				return;
			}
			if (TORVALIX.Configuration.Platform.Instance.HideShoppingCapability)
			{
				NotifyStateChanged(BookPurchaseStates.NotAvailable, true);

				return;
			}
			// Coming back from the credit card dialog reopens the purchase view instead of
			// recomputing ownership.
			if (((DialogViewModel)DialogViewModelRef).LastNavigationItem.Type.Name == "CreditCardDialogView")
			{
				this.PurchaseConfirmation = NewPurchaseView(Book);
				NotifyPropertyChanged(() => PurchaseConfirmation);

				this.NotifyStateChanged(BookPurchaseStates.Purchase, true);
				return;
			}

			// A book with no ISBN, or a library book with no vault record that is not a hold
			// request, is NotAvailable unless the library lists the ISBN with a loan expiration.
			if (string.IsNullOrEmpty(Book.Isbn) || (this.Book.GetType().Name == "LibraryBook" && LibraryModelRef.BookVaultBooks.Where(b => b.ISBN == Book.Isbn).Count() == 0 && ((LibraryBook)this.Book).BookTransaction != BookTransaction.HoldRequest))
			{
				LibraryBook libraryBook = LibraryModelRef.Books.Where(b => b.Isbn == Book.Isbn).FirstOrDefault();

				if (libraryBook == null || libraryBook.OnLoanExpiration == null)
				{
					this.NotifyStateChanged(BookPurchaseStates.NotAvailable, true);

					return;
				}
			}

			if ((this.Book.GetType().Name == "LibraryBook" && this.Book.Price == 0))
			{
				this.NotifyStateChanged(BookPurchaseStates.NotAvailable, true);

				return;
			}

			if (!ConnectionHelper.IsConnected)
			{
				this.NotifyStateChanged(BookPurchaseStates.NotAvailable, true);

				return;
			}

			// SingleOrDefault throws if the vault holds more than one record for this ISBN.
			BookOwnershipInfo libraryVaultBook = LibraryModelRef.BookVaultBooks.Where(a => a.ISBN == Book.Isbn).SingleOrDefault();

			this.IsAvailableForDownload = false;

			// An owned library entry, meaning not a hold and not a loan, shows AlreadyPurchased
			// when its vault record's status id is 1. Otherwise it is marked downloadable.
			if (LibraryModelRef.Books.Where(b => b.Isbn == Book.Isbn && (b.BookTransaction != BookTransaction.HoldRequest && b.BookTransaction != BookTransaction.OnLoan)).FirstOrDefault() != null)
			{
				if (libraryVaultBook != null && libraryVaultBook.RecordStatusId == 1)
				{
					NotifyStateChanged(BookPurchaseStates.AlreadyPurchased, true);
				}
				else
				{
					this.IsAvailableForDownload = true;
					NotifyStateChanged(BookPurchaseStates.DownloadImmediately, true);
				}

				return;
			}

			// A vault record that is neither a sample nor a loan counts as owned, with the same
			// status-id rule.
			if (LibraryModelRef.BookVaultBooks.Where(a => a.ISBN == this.Book.Isbn && (!IsSample(a.ProductTypeId) && !IsLoaner(a.TransactionType))) .FirstOrDefault() != null)
			{
				if (libraryVaultBook != null && libraryVaultBook.RecordStatusId == 1)
				{
					NotifyStateChanged(BookPurchaseStates.AlreadyPurchased, true);
				}
				else
				{
					IsAvailableForDownload = true;
					NotifyStateChanged(BookPurchaseStates.DownloadImmediately, true);
				}

				return;
			}

			// Manual-source store books are offered for immediate download; DownloadBookAction
			// then adds them as a FreeBook.
			if (this.Book.GetType().Name == "StoreBook" && ((StoreBook)this.Book).ProductSource == ProductSource.Manual)
			{
				IsAvailableForDownload = true;
				NotifyStateChanged(BookPurchaseStates.DownloadImmediately, true);
				return;
			}

			// Hold requests and existing samples hide the preview and raise no purchase state, so
			// whichever state was current stays.
			if (LibraryModelRef.Books.Where(b => b.Isbn == this.Book.Isbn && b.BookTransaction == BookTransaction.HoldRequest).FirstOrDefault() != null)
			{
				ShowPreview = false;
				return;
			}

			if (LibraryModelRef.BookVaultBooks.Where(a => a.ISBN == this.Book.Isbn && IsSample(a.ProductTypeId)).FirstOrDefault() != null)
			{
				ShowPreview = false;
				return;
			}

			// When no preview is available, ShowPreview keeps its previous value.
			if (Book.PreviewAvailable)
			{
				ShowPreview = true;
			}
		}

		// Deep clone
		private static T DeepClone<T>(T from)
		{
			// Serializing to memory and reading back yields an object graph that shares no
			// references with the source.
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryFormatter formatter = new BinaryFormatter();

				formatter.Serialize(stream, from);
				stream.Position = 0;
				object obj = formatter.Deserialize(stream);
				return (T)obj;
			}
		}

		// Explicit
		DependencyObjectType IBookDetailViewModel.DependencyObjectType
		{
			// These explicit members expose the base DependencyObject API through
			// IBookDetailViewModel, each forwarding unchanged to base.
			get
			{
				return base.DependencyObjectType;
			}
		}

		bool IBookDetailViewModel.IsSealed
		{
			get
			{
				return base.IsSealed;
			}
		}

		System.Windows.Threading.Dispatcher IBookDetailViewModel.Dispatcher
		{
			get
			{
				return base.Dispatcher;
			}
		}

		object IBookDetailViewModel.GetValue(DependencyProperty property)
		{
			return base.GetValue(property);
		}

		void IBookDetailViewModel.SetValue(DependencyProperty property, object value)
		{
			base.SetValue(property, value);
		}

		void IBookDetailViewModel.SetCurrentValue(DependencyProperty property, object value)
		{
			base.SetCurrentValue(property, value);
		}

		void IBookDetailViewModel.SetValue(DependencyPropertyKey key, object value)
		{
			base.SetValue(key, value);
		}

		void IBookDetailViewModel.ClearValue(DependencyProperty property)
		{
			base.ClearValue(property);
		}

		void IBookDetailViewModel.ClearValue(DependencyPropertyKey key)
		{
			base.ClearValue(key);
		}

		void IBookDetailViewModel.CoerceValue(DependencyProperty property)
		{
			base.CoerceValue(property);
		}

		void IBookDetailViewModel.InvalidateProperty(DependencyProperty property)
		{
			base.InvalidateProperty(property);
		}

		object IBookDetailViewModel.ReadLocalValue(DependencyProperty property)
		{
			return base.ReadLocalValue(property);
		}

		LocalValueEnumerator IBookDetailViewModel.GetLocalValueEnumerator()
		{
			return base.GetLocalValueEnumerator();
		}

		bool IBookDetailViewModel.CheckAccess()
		{
			return base.CheckAccess();
		}

		void IBookDetailViewModel.VerifyAccess()
		{
			base.VerifyAccess();
		}

		/// <summary>
		/// Static, so AvailableFormats reads in every open detail view share this one lock.
		/// </summary>
		private static object lockObject = new object();
	}
}
