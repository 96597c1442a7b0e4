using System;
using System.Globalization;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.ComponentModel;
using System.ComponentModel.Composition;

using TORVALIX.Windows.Controls;
using TORVALIX.Mirevex.Windows.Views.Shared;
using TORVALIX.Mirevex.Windows.Views.Store;
using TORVALIX.Mirevex.Windows.Views.Application;
using TORVALIX.Messaging;
using TORVALIX.Navigation;
using TORVALIX.Store.Services.DTO;
using TORVALIX.Models;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Globalization;
using TORVALIX.Mirevex.Windows.Views;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;

using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Mirevex.Windows.Views.Store
{
    /// <summary>
    /// ViewModel for the shopping cart view.
    /// Provides a set of ShoppingCartItems and the aggregated pricing total.
    /// </summary>
    public class ShoppingCartViewModel : TORVALIX.Windows.Views.ApplicationViewModel
    {
        // provides broadcast functionality
        private readonly IEventAggregator _eventAggregator = null;
        // the current shopping cart total. Needs to be created at this time because of the initial binding
        private OutputDataCartOutputTotals _totals = new OutputDataCartOutputTotals();
        private ShoppingCartItemViewModel _selectedItem;
        private double _tax;
        private enum ShoppingCartStates
        {
            NotEmpty,
            Empty
        };

        // HACK - Flag to update the shopping cart on the prior page when closing.
        // The ShoppingCart View can't use a StoreModel
        private bool _updateContent;
        /// <summary>
        /// Set only in Load; callers read it after closing to decide whether to refresh the prior
        /// page's cart.
        /// </summary>
        public bool UpdateContent { get { return _updateContent; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public ShoppingCartViewModel()
        {
            // Created before the event subscriptions, because Refresh adds to and removes from
            // this collection.
            ShoppingCartItems = new ObservableNotifiableCollection<ShoppingCartItemViewModel>();

            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            // These handlers keep this view model reachable from the StoreModel singleton until
            // Release removes them. Remove and count changes both lead to the same Refresh.
            StoreModel.Instance.RetrieveShoppingCartCompleted += OnShoppingCartChanged;
            StoreModel.Instance.CheckoutExCompleted += OnCheckoutCompleted;
            StoreModel.Instance.RemoveBookFromCartCompleted += OnShoppingCartChanged;
            StoreModel.Instance.ChangeBookCountCompleted += OnShoppingCartChanged;
        }

        // Command to Save the current setttings
        public ICommand SaveCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // Without the UpdateContent flag from Load, Save does nothing and the dialog
                    // stays open.
                    if (UpdateContent)
                        DialogViewModel.Instance.NavigateBackOrClose();
                });
            }
        }

        // Command to cancel the current settings
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(
                    (param) => DialogViewModel.Instance.NavigateBackOrClose());
            }
        }

        public ICommand ShowBookDetailCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    if (SelectedItem == null)
                    {
                        return;
                    }

                    // Trying to find the book after it has been added to the cart fails, so first find based
                    // on BTKey
                    var storeBook =
                        this.ShoppingCartItems.FirstOrDefault(item => item.Data.ProductBTKey == SelectedItem.Data.ProductBTKey).Book;

                    // If it fails, just use what is stored in the ShoppingCartItem
                    if (String.IsNullOrEmpty(storeBook.Isbn))
                    {
                        OutputDataCartOutputCartLineOut storeBookBasic =
                            this.ShoppingCartItems.FirstOrDefault(item => item.Data.ProductBTKey == SelectedItem.Data.ProductBTKey).Data;
                        storeBook.BTKey = storeBookBasic.ProductBTKey;
                        // Only the first PrimaryKey entry is checked; an empty PrimaryKey array
                        // throws, and a non-ISBN first key leaves Isbn empty.
                        storeBook.Isbn = storeBookBasic.PrimaryKey[0].type == "ISBN" ?
                        storeBookBasic.PrimaryKey[0].Value : "";
                    }

                    // Needed so that we will show the CloseButtonPanel
                    storeBook.BookDataTypeCode = BookDataTypeCode.Store;

                    // Show the store details
                    DialogViewModel.Instance.Navigate(new NavigationItem<BookDetailView>(storeBook, "IsNavigatingFromShoppingCart"));
                });
            }
        }

        // Command to checkout - also need to check if we already have a saved credit card
        public ICommand CheckoutCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    // See if there is a saved credit card
                    if (StoreModel.Instance.CreditCard != null)
                    {
                        DialogViewModel.Instance.Navigate(new NavigationItem<ShippingView>());
                    }
                    else
                    {
                        DialogViewModel.Instance.Navigate(new NavigationItem<CreditCardDialogView>(null, false));
                    }
                });
            }
        }

        // Command to initiate contacting support.
        public ICommand ContactSuppportCommand
        {
            get
            {
                // Process.Start opens the localized URL with the shell's default handler for it.
                return new RelayCommand(
                    (param) =>
                        Process.Start(
                            Platform.LocalizeUrl(Platform.Instance.ContactUsUrl)));
            }
        }

        // Command to remove the current shopping cart item
        public ICommand RemoveItemCommand
        {
            get
            {
                return new RelayCommand((param) =>
                    {
                        // indicate we are loading during the remove
                        this.NotifyStateChanged(LoadingStates.Loading, true);

                        // call the storemodel to remove the item
                        ShoppingCartItemViewModel itemToRemove = param as ShoppingCartItemViewModel;
                        // RemoveBookFromCart takes the Book, so the cart line's TSN and BTKey are
                        // copied onto it first.
                        itemToRemove.Book.ProductTSN = itemToRemove.Data.ProductTSN;
                        itemToRemove.Book.BTKey = itemToRemove.Data.ProductBTKey;
                        StoreModel.Instance.RemoveBookFromCart(itemToRemove.Book);

                        // create a new collection without the removed item so UI updates
                        ShoppingCartItems = new ObservableNotifiableCollection<ShoppingCartItemViewModel>(
                            ShoppingCartItems.Where(item => item.Data.ProductTSN != itemToRemove.Data.ProductTSN));
                        // ShoppingCartItems is an auto-property that raises no change itself, so
                        // the new collection must be announced here.
                        this.NotifyPropertyChanged(()=>ShoppingCartItems);
                });
            }
        }

        public ICommand VisitStoreCommand
        {
            get
            {
                return new RelayCommand((param) =>
                    {
                        // The dialog is closed first so the store opens in the main navigation
                        // behind it.
                        DialogViewModel.Instance.NavigateBackOrClose();
                        ApplicationModel.Current.Navigation.Navigate(new NavigationItem<StoreView>(string.Empty));
                    });
            }
        }

        
        /// <summary>
        /// Is there an item currently selected
        /// </summary>
        public bool IsItemSelected
        {
            get
            {
                return (SelectedItem != null);
            }
        }

        /// <summary>
        /// The current shopping cart's selected item
        /// </summary>
        public ShoppingCartItemViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;

                // Only IsItemSelected is announced; SelectedItem raises no change of its own.
                NotifyPropertyChanged(()=>IsItemSelected);
            }
        }

        /// <summary>
        /// This is a temporary convenience accessor to the global shopping cart
        /// </summary>
        public ShoppingCart ShoppingCart
        {
            get { return StoreModel.Instance.CurrentShoppingCart; }
        }

        /// <summary>
        /// Each set/get will create a new observable collection avoiding memory/cpu penalty of list.clear/add
        /// </summary>
        public ObservableNotifiableCollection<ShoppingCartItemViewModel> ShoppingCartItems { get; set; }    
        
        /// <summary>
        /// Total for the shopping cart.
        /// </summary>
        public String Total
        {
            get 
            {
                try
                {
                    // Only the first Items entry and its first Totals entry are read. With no cart
                    // it shows zero; an empty Items or Totals sequence throws in ElementAt and the
                    // getter returns "Error".
                    double total = 0.0;

                    if (ShoppingCart != null && ShoppingCart.Items != null)
                        total = Convert.ToDouble(ShoppingCart.Items.ElementAt(0).Totals.ElementAt(0).CartTotal, CultureInfo.InvariantCulture);
                    
                    return CurrencyHelper.PriceToString(total);
                }
                catch
                {
                    return "Error";
                }
            }
        }

        /// <summary>
        /// Subtotal for the shopping cart.
        /// </summary>
        public String SubTotal
        {
            get
            {
                try
                {
                    double subTotal = 0.0;

                    if (ShoppingCart != null && ShoppingCart.Items != null)
                        subTotal = Convert.ToDouble(ShoppingCart.Items.ElementAt(0).Totals.ElementAt(0).CartSubtotal, CultureInfo.InvariantCulture);
                    return CurrencyHelper.PriceToString(subTotal);
                }
                catch
                {
                    return "Error";
                }
            }
        }

        /// <summary>
        /// Tax for the shopping cart.
        /// </summary>
        public String Tax
        {
            get 
            {
                try
                {
                    double tax = 0.0;

                    if (ShoppingCart != null && ShoppingCart.Items != null)
                        tax = Convert.ToDouble(ShoppingCart.Items.ElementAt(0).Totals.ElementAt(0).CartTax, CultureInfo.InvariantCulture);

                    return CurrencyHelper.PriceToString(tax);
                }
                catch
                {
                    return "Error";
                }
            }
        }

        /// <summary>
        /// Postage for the shopping cart.
        /// </summary>
        public String Postage
        {
            get 
            {
                try
                {
                    double postage = 0.0;

                    if (ShoppingCart != null && ShoppingCart.Items != null)
                        postage = Convert.ToDouble(ShoppingCart.Items.ElementAt(0).Totals.ElementAt(0).CartPostage, CultureInfo.InvariantCulture);

                    return CurrencyHelper.PriceToString(postage);
                }
                catch
                {
                    return "Error";
                }
            }
        }

        /// <summary>
        /// Derived from ApplicationViewModel.
        /// Sends out a call to obtain the current shopping cart for the user.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Login is only tried when no cart is cached. If it fails, the alert is shown and
            // Refresh still runs, so the view ends in the Empty state instead of staying Loading.
            if (StoreModel.Instance.CurrentShoppingCart == null)
            {
                NotifyStateChanged(LoadingStates.Loading, true);

                // login if not already and retrieve shopping cart
                if (!TORVALIX.Security.LoginHelper.Instance.IsBTLoggedIn)
                {
                    try
                    {
                        AuthenticationModel.Current.Login(AuthenticationModel.Current.CurrentUser);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are shown as an alert rather than rethrown, so Initialize
                        // always reaches Refresh.
                        Execute.OnUIThread(() => (System.Windows.Application.Current as IMirevexApplication).Alert(ex.Message));
                    }
                }
            }

            Refresh();
        }

        /// <summary>
        /// Derived from ApplicationViewModel.
        /// Overrides default behavior of ApplicationViewModel.Load
        /// Allows the child to decide if the navigation cache should be maintained.
        /// </summary>
        /// <param name="parameters">A list of objects representing potential parameters from the originating navigation item.</param>
        public override void Load(object parameters)
        {
            base.Load(parameters);
            
            var paramList = parameters as object[];

            // Load expects parameters to be an object[]; anything else leaves paramList null and
            // throws here. Only a boxed true in the first slot sets the flag, and a null first
            // element throws.
            if (paramList.Length > 0 && paramList[0].Equals(true))
                _updateContent = true;
        }

        /// <summary>
        /// Derived from ApplicationViewModel.
        /// Removes handler references to ensure a clean object teardown.
        /// </summary>
        public override void Release()
        {
            base.Release();
            
            // Must mirror the four subscriptions in the constructor exactly, or the singleton
            // keeps calling a released view model.
            StoreModel.Instance.RetrieveShoppingCartCompleted -= OnShoppingCartChanged;
            StoreModel.Instance.CheckoutExCompleted -= OnCheckoutCompleted;
            StoreModel.Instance.RemoveBookFromCartCompleted -= OnShoppingCartChanged;
            StoreModel.Instance.ChangeBookCountCompleted -= OnShoppingCartChanged;
        }

        private void OnCheckoutCompleted(object sender, EventArgs e)
        {
            // Any completion args that are not AsyncCompletedEventArgs skip the success path and
            // fall through to the generic message below.
            if (e is AsyncCompletedEventArgs replyArgs)
            {
                Execute.OnUIThread(() =>
                {
                    if (replyArgs.Error == null)
                    {
                        // Other views hear about the changed cart before the dialog closes.
                        _eventAggregator.Publish(new ShoppingCartUpdatedMessage());
                        DialogViewModel.Instance.NavigateBackOrClose();
                    }
                    else
                    {
                        MessageBox.Show(replyArgs.Error.Message);
                    }
                });

                return;
            }

            MessageBox.Show("An unknown error occured while checking out. Please try again later.");
        }

        /// <summary>
        /// Removal of an item from the shopping cart has completed. Refresh the display.
        /// </summary>
        private void OnRemoveBookFromCartCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // update the shopping cart
            this.NotifyPropertyChanged(() => ShoppingCart);

            // indicate we are complete
            this.NotifyStateChanged(LoadingStates.Loaded, true);

            // update the shopping cart state if empty
            if (ShoppingCartItems.Count == 0)
            {
                this.NotifyStateChanged(ShoppingCartStates.Empty, true);
            }

            Refresh();
        }

        /// <summary>
        /// Response from server with shopping cart data. Refresh the display.
        /// </summary>
        void OnShoppingCartChanged(object sender, EventArgs e)
        {
            // Store events may be raised off the UI thread, and Refresh changes a collection bound
            // to the UI.
            Execute.OnUIThread(() =>
            {
                Refresh();
            });
        }
        #region Private Methods
        // helper function to refresh the shopping cart data.
        private void Refresh()
        {
            // if there were items to change, the shopping cart would not be null
            if (ShoppingCart != null && ShoppingCart.Items != null && ShoppingCart.Items.Any() && ShoppingCart.Items.ElementAt(0).CartLineOut != null && ShoppingCart.Items.ElementAt(0).CartLineOut.Any())
            {
                // add stuff in from the response that is not already in the collection
                var foreignCartItems =
                    ShoppingCart.Items.ElementAt(0).CartLineOut.Select(item => new ShoppingCartItemViewModel(item));
                // Incoming lines are matched to existing items by ProductBTKey, and only unmatched
                // ones are added. SingleOrDefault throws InvalidOperationException if two existing
                // items share a ProductBTKey.
                foreach (var cartItem in foreignCartItems)
                {
                    // find the first one that matches the item
                    if (ShoppingCartItems.Where(s => s.Data.ProductBTKey == cartItem.Data.ProductBTKey)
                            .SingleOrDefault() == null)
                    {
                        ShoppingCartItems.Add(cartItem);
                    }
                }

                // remove stuff in the collection that isn't in the response: an item stays while a
                // line of the response has its ProductBTKey
                var lines = ShoppingCart.Items.ElementAt(0).CartLineOut;
                foreach (var staleItem in ShoppingCartItems.Where(s => !lines.Any(line => line.ProductBTKey == s.Data.ProductBTKey)).ToList())
                {
                    ShoppingCartItems.Remove(staleItem);
                }

                // These strings are recomputed on every get, so the bindings must be told to read
                // them again.
                this.NotifyPropertyChanged(() => SubTotal);
                this.NotifyPropertyChanged(() => Total);
                this.NotifyPropertyChanged(() => Tax);
                this.NotifyPropertyChanged(() => Postage);
                // shopping cart has 0 - 1 elements all the time - refresh it
                this.NotifyPropertyChanged(() => ShoppingCart);
                
                // The cart state is set before Loaded so the content state is already right when
                // loading ends.
                this.NotifyStateChanged(ShoppingCartStates.NotEmpty, true);
                this.NotifyStateChanged(LoadingStates.Loaded, true);
            }
            else
            {
                // A missing cart, missing or empty Items or an empty first CartLineOut all count as
                // empty.
                ShoppingCartItems.Clear();
                this.NotifyStateChanged(ShoppingCartStates.Empty, true);
                this.NotifyStateChanged(LoadingStates.Loaded, true);
            }
        }
        #endregion
    }

    /// <summary>
    /// View for the purchase confirmation.
    /// </summary>
    [Export()]
    public class PurchaseConfirmationView : ApplicationView
    {
        /// <summary>
        /// NonShared makes MEF create a separate view model for each view. It is stored only as the
        /// DataContext.
        /// </summary>
        [Import(RequiredCreationPolicy = CreationPolicy.NonShared)]
        public PurchaseConfirmationViewModel ViewModelRef
        {
            get { return this.DataContext as PurchaseConfirmationViewModel; }
            set { this.DataContext = value; }
        }

        public PurchaseConfirmationView()
        {
            // Points style lookup at this type, so its own default template is used and not
            // ApplicationView's.
            this.DefaultStyleKey = typeof(PurchaseConfirmationView);
        }
    }
}
