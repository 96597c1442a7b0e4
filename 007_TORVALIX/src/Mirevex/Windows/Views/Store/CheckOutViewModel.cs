/*
 * Backs the checkout dialog: it shows the current StoreModel cart and card, lets the user apply a
 * promo code, and places the order. Load copies the lines of the cart's first entry into
 * ShoppingCartItems, and the total properties read that same entry's first totals record each time
 * they are read. Checkout and coupon validation are asynchronous StoreModel calls whose completion
 * events come back here. The checkout handler is attached in Initialize and removed in Release,
 * while the coupon handler is attached per request and removes itself when it runs. The other
 * commands move the dialog to the cart, card or shipping pages or close it.
 */
using System;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TORVALIX.Mirevex.Windows.Views.Application;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Data;
using TORVALIX.Globalization;
using TORVALIX.Models;
using TORVALIX.Navigation;
using TORVALIX.Store.Data;
using TORVALIX.Store.Services;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;
using System.ComponentModel;
using Microsoft.Practices.ServiceLocation;
using TORVALIX.Messaging;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    public class CheckOutViewModel : ApplicationViewModel
    {
        #region Fields
        /// <summary>
        /// Resolved once in the constructor; used to publish ShoppingCartUpdatedMessage after a
        /// successful checkout.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        private CreditCard _card;
        private OutputDataCartOutputTotals _totals = new OutputDataCartOutputTotals();
        private string _priceWithPromo=string.Empty;
        
        #endregion Fields

        #region Constructor
        public CheckOutViewModel()
        {
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // Created empty here so the collection exists before Load fills it.
            ShoppingCartItems = new ObservableCollection<ShoppingCartItemViewModel>();
        }
        #endregion Constructor

        #region Commands
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    DialogViewModel.Instance.NavigateBackOrClose();
                });
            }
        }

        public bool CanConfirm
        {
            get
            {
                return true;
            }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // The loading state set here is cleared in OnCheckoutCompleted, which receives
                    // the reply only if Initialize has attached it.
                    NotifyStateChanged(LoadingStates.Loading);
                    
                    StoreModel.Instance.CheckoutEx(); //callback goes to   OnCheckoutCompleted
                });
            }
        }
        public ICommand UpdateShoppingCartCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Each update command opens another dialog page with true as its parameter;
                    // the card command also passes the current card.
                    DialogViewModel.Instance.Navigate(new NavigationItem<ShoppingCartView>(true));
                });
            }
        }

        public ICommand UpdateCreditCardInfoCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    DialogViewModel.Instance.Navigate(new NavigationItem<CreditCardDialogView>(Card, true));
                });
            }
        }

        public ICommand UpdateShippingInfoCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    DialogViewModel.Instance.Navigate(new NavigationItem<ShippingView>(true));
                });
            }
        }

        public ICommand AddPromoCodeCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Works as a toggle: hiding the promo field also clears the entered code and
                    // raises its change.
                    if (IsPromoCodeVisibile == true)
                    {
                        IsPromoCodeVisibile = false;
                        PromoCode = "";
                        NotifyPropertyChanged(() => PromoCode);                        
                    }
                    else
                        IsPromoCodeVisibile = true;
                    
                    NotifyPropertyChanged(() => IsPromoCodeVisibile);

                });
            }
        }

        public ICommand GetPriceWithPromoCodeCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    NotifyStateChanged(LoadingStates.Loading);

                    if (ShoppingCartItems != null)
                    {
                        // Attached per request; OnValidateCouponCompleted detaches it, so the
                        // handler does not stay attached after its reply.
                        StoreModel.Instance.ValidateCouponCompleted += OnValidateCouponCompleted;
                        var cartItems = ShoppingCartItems;
                        // The coupon is checked against each cart line's ProductTSN together with
                        // the card and code. The line's own TSN is there before the book lookup.
                        var listOfIsbns = cartItems.Select(
                            vm => vm.Data.ProductTSN
                                   ).ToArray();

                        StoreModel.Instance.ValidateCoupon(Card, PromoCode, listOfIsbns);
                                               
                                    
                        // The promo field is hidden right away, before the reply arrives.
                        IsPromoCodeVisibile = false;                        
                        NotifyPropertyChanged(() => IsPromoCodeVisibile);
                    }

                });
            }
        }
        #endregion Commands

        #region Properties
        public ICreditCard Card
        {
            get { return StoreModel.Instance.CreditCard; }
        }

        public ShoppingCart ShoppingCart
        {
            get { return StoreModel.Instance.CurrentShoppingCart; }
        }

        public String Price { get; set; }

        public string PromoDiscount { get; set; }

        public string PriceWithPromo
        {
            get
            {
                // Falls back to Total until a coupon reply sets a discounted price, so the plain
                // total shows when no promo applies.
                if (string.IsNullOrEmpty(_priceWithPromo))
                    return Total;
                return _priceWithPromo;
            }
            set
            {
                _priceWithPromo = value;                
            }
        }

        public String PromoCode { get; set; }

        public Boolean IsPromoCodeVisibile { get; set; }

        public Boolean IsPromoApplied { get; set; }

		public ObservableCollection<ShoppingCartItemViewModel> ShoppingCartItems { get; set; }

        public string SubTotal
        {
            get
            {
                // Parses the server's string with the invariant culture, so "12.50" is read as
                // 12.5 even where the local decimal separator is a comma, then formats it through
                // CurrencyHelper. It expects ShoppingCart.Items to have at least one entry with at
                // least one totals record.
                double cartSubTotal = Convert.ToDouble(ShoppingCart.Items.ElementAt(0).Totals.ElementAt(0).CartSubtotal, CultureInfo.InvariantCulture);
                return CurrencyHelper.PriceToString(cartSubTotal);
            }
        }

        public string Tax
        {
            get
            {
                // Same parsing and formatting as SubTotal, applied to the cart tax.
                double cartTaxTotal = Convert.ToDouble(ShoppingCart.Items.ElementAt(0).Totals.ElementAt(0).CartTax, CultureInfo.InvariantCulture);
                return CurrencyHelper.PriceToString(cartTaxTotal);
            }
        }

        public string Total
        {
            get
            {
                // Same parsing and formatting as SubTotal, applied to the cart total;
                // PriceWithPromo also falls back to this value.
                double cartTotal = Convert.ToDouble(ShoppingCart.Items.ElementAt(0).Totals.ElementAt(0).CartTotal, CultureInfo.InvariantCulture);
                return CurrencyHelper.PriceToString(cartTotal);
                
            }
        }

        public string ShippingAndHandling
        {
            get
            {
                // Same parsing and formatting as SubTotal, applied to the cart postage.
                double cartPostagageTotal = Convert.ToDouble(ShoppingCart.Items.ElementAt(0).Totals.ElementAt(0).CartPostage, CultureInfo.InvariantCulture);
                return CurrencyHelper.PriceToString(cartPostagageTotal);
                
            }
        }
        #endregion Properties

        #region Methods

		public override void Initialize()
		{
			base.Initialize();

           // Must run before ConfirmCommand so the checkout reply reaches OnCheckoutCompleted;
           // Release removes it.
           StoreModel.Instance.CheckoutExCompleted += this.OnCheckoutCompleted;
           NotifyStateChanged(LoadingStates.Loaded); 

		}




		public override void Load(object parameters)
		{
            base.Load(parameters);
			if (ShoppingCart.Items != null)
			{
				// Only the first cart entry's lines are shown, the same entry the total properties
				// read.
				foreach (var item in ShoppingCart.Items.ElementAt(0).CartLineOut)
				{
					var itemViewModel = new ShoppingCartItemViewModel(item);
					ShoppingCartItems.Add(itemViewModel);
				}
				NotifyPropertyChanged(() => ShoppingCart);
			}
		}

		public override void Release()
		{
			base.Release();

            StoreModel.Instance.CheckoutExCompleted -= this.OnCheckoutCompleted;
		}

        private void OnCheckoutCompleted(object sender, EventArgs e)
        {
			// Runs on the UI thread because the handler changes view state and opens dialogs.
			Execute.OnUIThread(() => {
			    NotifyStateChanged(LoadingStates.Loaded);

                // Only AsyncCompletedEventArgs carry an error result; any other argument type is
                // reported as an unknown error.
                var completedEventArgs = e as AsyncCompletedEventArgs;
                if (completedEventArgs != null)
                {
                    if (completedEventArgs.Error == null)
                    {
                        // On success the cart change is broadcast, the user is told, and the
                        // dialog closes.
                        _eventAggregator.Publish(new ShoppingCartUpdatedMessage());

                        MessageDialog.Alert(LocalizedStrings.Lookup("store_checkout_success_title"), LocalizedStrings.Lookup("store_checkout_success"));
                        DialogViewModel.Instance.CloseCommand.Execute(null);
                    }
                    else
                    {
                        MessageDialog.Alert(completedEventArgs.Error.Message);
                    }
                }
                else
                {
                    MessageDialog.Alert(LocalizedStrings.Lookup("store_checkout_unknown_error"));
                }
			});
        }

        #region Validate coupon
        private void OnValidateCouponCompleted(object sender, ValidateCouponCompletedEventArgs e)
        {
            // Removed first so this handler runs once per ValidateCoupon call.
            StoreModel.Instance.ValidateCouponCompleted -= OnValidateCouponCompleted;
            NotifyStateChanged(LoadingStates.Loaded);

            // An exception takes precedence over server errors; the discount is applied only when
            // both are null.
            if (e.Exception != null)
                MessageDialog.Alert(e.Exception.Message);
            else if (e.Errors != null)
            {
                // Server errors are joined one per line. Each code is looked up as a localized
                // key, so code 42 becomes "BTError42"; when the lookup returns the key itself, the
                // server's ErrorText is used instead.
                MessageDialog.Alert(e.Errors.Error.Aggregate("",
                    (before, error) =>
                    {
                        var errorCode = "BTError" + error.ErrorCode;
                        var retrievedMessage = LocalizedStrings.Lookup(errorCode);

                        return before + (errorCode.Equals(retrievedMessage) ? error.ErrorText : retrievedMessage) + "\n";
                    }));
            }
            else
            {
                // The display strings are set before the change notifications are raised, so
                // bindings read the new values.
                PromoDiscount = " =" + CurrencyHelper.PriceToString(e.PromoSavings);
                PriceWithPromo = CurrencyHelper.PriceToString(e.CartTotal);
                
                 
                IsPromoApplied = true;
                NotifyPropertyChanged(() => PromoDiscount);
                NotifyPropertyChanged(() => PriceWithPromo);
                NotifyPropertyChanged(() => IsPromoApplied);
                NotifyPropertyChanged(() => Price);
                
            }		
        }
        #endregion Validate coupon

        #endregion Methods
    }
}
