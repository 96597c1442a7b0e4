/*
 * Drives the confirmation screen for buying one book. Load takes the book and an optional parent
 * view model from an object array and, outside proxy mode, reads the stored credit card.
 * Confirming runs ValidatePurchase on a background worker, which hands its result to
 * CompleteValidation on the UI thread; on success that calls CompletePurchase, which buys on a
 * second worker and then returns control to the parent or closes the dialog. A separate promo-code
 * flow subscribes to the store model's coupon event for each request and shows the discounted
 * total when it completes.
 */
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Globalization;
using TORVALIX.Models.Primitives;
using TORVALIX.Navigation;
using TORVALIX.Store.Data;
using TORVALIX.Store.Services;
using TORVALIX.Store.Services.Async;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using System.Xml.Linq;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    [Export]
    public class PurchaseConfirmationViewModel : ApplicationViewModel
    {
        #region Private Fields

        /// <summary>
        /// Backing field so that setting Book raises a change notification.
        /// </summary>
        private Data.Book _book;
        #endregion

        #region Constructor

        public PurchaseConfirmationViewModel()
        {
            // The command parameter is ignored; ConfirmPurchase defers validation rather than
            // running it inside the command call.
            ConfirmPurchaseCommand = new RelayCommand(param =>
            {
                ConfirmPurchase();
            });

            // Cancelling is handed to the parent supplied by Load; with no parent the command does
            // nothing.
            CancelPurchaseCommand = new RelayCommand((param) =>
            {
                // Parent is read once, so the null check and the call use the same value.
                var parent = Parent;
                if (parent != null)
                {
                    parent.CancelPurchase();
                }
            });

            UpdateCreditInformationCommand = new RelayCommand((param) =>
            {
                var firstRun = true;
                DialogViewModelRef.Navigate(new NavigationItem<CreditCardDialogView>(CreditCard, firstRun));
            });

            AddPromoCodeCommand = new RelayCommand((param) =>
            {
                // Hiding the entry clears PromoCode, so a hidden field does not carry an old code
                // into the Purchase call in CompletePurchase.
                if (IsPromoCodeVisibile)
                {
                    IsPromoCodeVisibile = false;
                    PromoCode = "";
                    NotifyPropertyChanged<string>(() => PromoCode);
                }
                else
                {
                    IsPromoCodeVisibile = true;
                }
                NotifyPropertyChanged<bool>(() => IsPromoCodeVisibile);
            });

            GetPriceWithPromoCodeCommand = new RelayCommand((param) =>
            {
                // The applying state stays until OnValidateCouponCompleted sets Loaded.
                NotifyStateChanged(LoadingStates.ApplyingChanges);

                // The handler is attached before the request is sent and removes itself on its
                // first run, so each subscription serves one response.
                StoreModelRef.ValidateCouponCompleted += OnValidateCouponCompleted;
                // Only this book's ProductTSN is sent, as a one-element list.
                StoreModelRef.ValidateCoupon(CreditCard, PromoCode, new string[] { Book.ProductTSN });

                // The field is hidden but PromoCode is kept, so CompletePurchase still sends it.
                IsPromoCodeVisibile = false;
                NotifyPropertyChanged<bool>(() => IsPromoCodeVisibile);
            });

            IsPromoCodeVisibile = false;
            NotifyPropertyChanged<bool>(() => IsPromoCodeVisibile);
        }

        #endregion

        #region Public Properties

        public string PromoCode { get; set; }
        public bool IsPromoCodeVisibile { get; set; }
        public bool IsPromoApplied { get; set; }

        public ICreditCard CreditCard { get; set; }

        /// <summary>
        /// Holds the text "true" or "false" rather than a bool; it is set in Initialize,
        /// CompleteValidation and CompletePurchase.
        /// </summary>
        public string ConfirmEnabled { get; set; }

        [Import]
        public IDialogViewModel DialogViewModelRef { get; set; }

        [Import]
        public IStoreModel StoreModelRef { get; set; }

        public Data.Book Book
        {
            get { return _book; }
            set
            {
                _book = value;
                NotifyPropertyChanged<Data.Book>(() => Book);
            }
        }

        /// <summary>
        /// The localized format string receives the book title as its first argument; before Load
        /// supplies a book the caption is empty.
        /// </summary>
        public string ConfirmPurchaseCaption
        {
            get
            {
                if (Book != null)
                {
                    return string.Format(
                        LocalStringExtension.Lookup("store_details_purchase_caption"),
                        Book.Title);
                }
                return string.Empty;
            }
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Set only by Load from the second array element; it stays null when that element is
        /// missing or is not an IBookDetailViewModel.
        /// </summary>
        private IBookDetailViewModel Parent { get; set; }

        #endregion

        /// <summary>
        /// Holds the last result passed to CompleteValidation.
        /// </summary>
        public ValidationRequest Validation { get; set; }

        #region Commands

        public ICommand ConfirmPurchaseCommand { get; private set; }
        public ICommand CancelPurchaseCommand { get; private set; }
        public ICommand UpdateCreditInformationCommand { get; private set; }
        public ICommand AddPromoCodeCommand { get; private set; }
        public ICommand GetPriceWithPromoCodeCommand { get; private set; }
        #endregion

        #region Public Methods

        public override void Initialize()
        {
            base.Initialize();

            // Runs after the current message loop pass, so Load must already have set Book, or
            // Book.Price throws.
            Execute.EndOfMessageLoop(() =>
            {
                Price = CurrencyHelper.PriceToString(Book.Price);
                NotifyPropertyChanged<string>(() => Price);
                ConfirmEnabled = "true";
                NotifyPropertyChanged<string>(() => ConfirmEnabled);
            });
        }

        public override void Release()
        {
            base.Release();
        }

        public override void Load(object parameters)
        {
            base.Load(parameters);

            // Expects an array of { book, parent }; a non-array leaves both unchanged, and an
            // element of the wrong type becomes null through the as cast.
            var parametersArray = parameters as object[];
            if (parametersArray != null)
            {
                if (parametersArray.Length > 0)
                {
                    Book = parametersArray[0] as Data.Book;
                }
                if (parametersArray.Length > 1)
                {
                    Parent = parametersArray[1] as IBookDetailViewModel;
                }
            }

            // The caption is computed from Book, so it is raised after Book may have changed.
            NotifyPropertyChanged<string>(() => ConfirmPurchaseCaption);

            // In proxy mode no stored card is read, and CreditCard keeps whatever value it already
            // had.
            if (!Platform.Instance.MirevexServicesUrls.UseMirevexServicesProxy)
            {
                CreditCard = StoreModelRef.GetStoredCreditCardInfo();
            }

            // The card notification is sent on the UI thread.
            Execute.OnUIThread(() =>
            {
                NotifyPropertyChanged<ICreditCard>(() => CreditCard);
            });
        }

        #endregion Public Methods

        private void ValidatePurchase()
        {
            var worker = new BackgroundWorker();

            worker.DoWork += (sender, e) =>
            {
                if (Platform.Instance.MirevexServicesUrls.UseMirevexServicesProxy)
                {
                    Execute.OnUIThread(() =>
                    {
                        // Proxy mode builds a Gateway/Response document with ReturnCode 0 and an
                        // empty ReturnMessage, and passes it through the same CompleteValidation
                        // path as a real result, with no store call.
                        var success = new XDocument(new XElement("Gateway", new XElement(
                                                "Response", new XElement("ReturnCode", 0),
                                                new XElement("ReturnMessage", ""))));
                        var validation = new ValidationRequest(new BtsResponse(success), Book);
                        NotifyStateChanged(LoadingStates.Loaded);
                        CompleteValidation(validation);
                    });
                    return;
                }

                // Without a card the worker only opens the card dialog; no validation runs and the
                // loading state is left as it was.
                if (CreditCard == null)
                {
                    Execute.OnUIThread(() =>
                    {
                        var firstRun = true;

                        if (CreditCard != null)
                        {
                            DialogViewModelRef.Navigate(
                                new NavigationItem<CreditCardDialogView>(CreditCard, firstRun));
                        }
                        else
                        {
                            DialogViewModelRef.Navigate(
                                new NavigationItem<CreditCardDialogView>(null, firstRun));
                        }
                    });
                }
                else
                {
                    // This is a synchronous store call on the worker thread; only its result is
                    // marshalled to the UI thread.
                    var validation = StoreModelRef.ValidatePurchase(CreditCard, Book);

                    Execute.OnUIThread(() =>
                    {
                        NotifyStateChanged(LoadingStates.Loaded);
                        CompleteValidation(validation);
                    });
                }
            };
            worker.RunWorkerAsync();
        }

        public string Price { get; set; }
        public string PromoDiscount { get; set; }
        public string PriceWithPromo { get; set; }

        /// <summary>
        /// Every caller shown runs this on the UI thread. An error or an OK-with-comment response
        /// shows its message and disables confirm without buying; any other response goes on to
        /// CompletePurchase.
        /// </summary>
        private void CompleteValidation(ValidationRequest result)
        {
            Validation = result;

            if (result.Response.IsError || result.Response.IsOkButHasComment)
            {
                MessageDialog.Alert(result.Response.ErrorMessage);
                ConfirmEnabled = "false";
            }
            else
            {
                CompletePurchase();
            }

            NotifyPropertyChanged<string>(() => ConfirmEnabled);
            NotifyPropertyChanged<ValidationRequest>(() => Validation);
        }

        private void ConfirmPurchase()
        {
            // A zero delay still routes ValidatePurchase through AnimationHelper instead of
            // calling it directly.
            AnimationHelper.Delay(TimeSpan.FromSeconds(0), () =>
            {
                ValidatePurchase();
            });
        }

        private void CompletePurchase()
        {
            // Only the error branch below resets the state to Loaded.
            NotifyStateChanged(LoadingStates.ApplyingChanges);

            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                PurchaseRequest purchaseResult = null;
                if (!Platform.Instance.MirevexServicesUrls.UseMirevexServicesProxy)
                {
                    // The current PromoCode is sent with the purchase, including a code whose
                    // entry field is hidden.
                    purchaseResult = StoreModelRef.Purchase(CreditCard, Book, PromoCode);
                }

                // In proxy mode nothing is bought and purchaseResult stays null.
                if (purchaseResult != null && purchaseResult.Response.IsError)
                {
                    // The error branch updates state and alerts directly from the worker thread,
                    // while the success branch marshals to the UI thread.
                    ConfirmEnabled = "false";
                    NotifyPropertyChanged<string>(() => ConfirmEnabled);
                    NotifyStateChanged(LoadingStates.Loaded);
                    MessageDialog.Alert(purchaseResult.Response.ErrorMessage);
                }
                else
                {
                    // A comment is shown, but the purchase is still treated as completed.
                    if (purchaseResult != null && purchaseResult.Response.IsOkButHasComment)
                    {
                        MessageDialog.Alert(purchaseResult.Response.ErrorMessage);
                    }
                    Execute.OnUIThread(() =>
                    {

                        // The parent handles a finished purchase; without one the dialog navigates
                        // back or closes.
                        if (Parent != null)
                        {
                            Parent.PurchaseCompleted();
                        }
                        else
                        {
                            DialogViewModelRef.NavigateBackOrClose();
                        }
                    });
                }
            };
            worker.RunWorkerAsync();
        }

        #region Event Handlers

        private void OnValidateCouponCompleted(object sender, ValidateCouponCompletedEventArgs e)
        {
            // The handler detaches before doing anything else, so a later ValidateCoupon call
            // needs a fresh subscription.
            StoreModelRef.ValidateCouponCompleted -= OnValidateCouponCompleted;

            NotifyStateChanged(LoadingStates.Loaded);

            if (e.Exception != null)
            {
                MessageDialog.Alert(e.Exception.Message);
            }
            else if (e.Errors != null)
            {
                // Error messages are joined, one per line. For each error the key "BTError" + code
                // is looked up, e.g. code 12 gives "BTError12"; if the lookup returns the key
                // unchanged, the server's ErrorText is used instead.
                MessageDialog.Alert(e.Errors.Error.Aggregate(
                    "", (before, error) =>
                    {
                        var resourceName = "BTError" + error.ErrorCode;
                        var errorMessage = LocalizedStrings.Lookup(resourceName);
                        return before + (resourceName.Equals(errorMessage) ? error.ErrorText : errorMessage) + "\n";
                    }
                ));
            }
            else
            {
                // The discount is shown with a leading " =", and the cart total becomes the promo
                // price. Price is raised again even though its value has not changed.
                PromoDiscount = " =" + CurrencyHelper.PriceToString(e.PromoSavings);
                PriceWithPromo = CurrencyHelper.PriceToString(e.CartTotal);
                IsPromoApplied = true;
                NotifyPropertyChanged<string>(() => PromoDiscount);
                NotifyPropertyChanged<string>(() => PriceWithPromo);
                NotifyPropertyChanged<bool>(() => IsPromoApplied);
                NotifyPropertyChanged<string>(() => Price);
               
            }
        }

        #endregion
    }

    public class CreditCardDialogView : ApplicationView
    {
        /// <summary>
        /// Each construction sets the style key to this type and attaches a new
        /// CreditCardDialogViewModel as the data context.
        /// </summary>
        public CreditCardDialogView()
        {
            DefaultStyleKey = typeof(CreditCardDialogView);
            DataContext = new CreditCardDialogViewModel();
        }
    }
}
