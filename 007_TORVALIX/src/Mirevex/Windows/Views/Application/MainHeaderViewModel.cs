/*
 * Drives the main window header. It exposes navigation, dialog and window-close commands and
 * reflects title, busy, login, shopping cart and accessibility values as bindable properties. It
 * also pushes named states through NotifyStateChanged: login, maximize, selected view, shopping
 * availability, cart message and connectivity. The constructor subscribes to title, subtitle,
 * busy, login, logout and user-setting changes; Initialize subscribes to connectivity, window,
 * navigation and store events and then pushes the current states once. Release removes the
 * Initialize subscriptions together with the login, logout and settings handlers. Cart values are
 * read from StoreModel.Instance.CurrentShoppingCart each time they are requested, never stored
 * here.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using TORVALIX;
using TORVALIX.Models;
using TORVALIX.Configuration;
using TORVALIX.Navigation;

using TORVALIX.Mirevex.Windows.Views.GetStarted;
using TORVALIX.Mirevex.Windows.Views.Library;
using TORVALIX.Mirevex.Windows.Views.Reading;
using TORVALIX.Mirevex.Windows.Views.Settings;
using TORVALIX.Mirevex.Windows.Views.Store;
using TORVALIX.Store.Services.DTO;
using System.Windows.Input;
using TORVALIX.Windows.Views.Shared;
using TORVALIX.Security;
using TORVALIX.Windows.Views.Application;
using TORVALIX.Net;
using System.ComponentModel.Composition;

namespace TORVALIX.Mirevex.Windows.Views.Application
{
    public class MainHeaderViewModel : TORVALIX.Windows.Views.Application.MainHeaderViewModel
    {
        /// <summary>
        /// Each enum below is passed to NotifyStateChanged by one handler or Invalidate method,
        /// which picks exactly one member per call.
        /// </summary>
        enum LoginStates 
        { 
            LoggedIn, 
            LoggedOut
        }
        
        enum MaximizeStates 
        { 
            MaximizeUp, 
            MaximizeDown 
        }
        
        enum ViewSelectionStates 
        { 
            None, 
            LibrarySelected, 
            StoreSelected 
        }
        
        enum ShoppingAvailableState 
        { 
            ShoppingNotAvailable, 
            ShoppingAvailable 
        }
        
        enum ShoppingCartStates 
        { 
            /// <summary>
            /// In this class only CartMessageVisible is sent, and only from
            /// OnShoppingCartRetrieved.
            /// </summary>
            CartMessageHidden, 
            CartMessageVisible
        }

        /// <summary>
        /// Does nothing without stored credentials. It navigates to the store when nothing is shown
        /// yet or when the current item is any other view, so a click while already in the store
        /// adds no navigation.
        /// </summary>
        public ICommand StoreCommand
        {
            get
            {
                // Each read of a command property builds a new RelayCommand; the commands keep no
                // state of their own.
                return new RelayCommand(param =>
                {
                    if (!AuthenticationModel.Current.HasCredentials)
                    {
                        return;
                    }
                    
                    if (ApplicationModel.Current.Navigation.CurrentItem == null || ApplicationModel.Current.Navigation.CurrentItem.Type != typeof(StoreView))
                    {
                        ApplicationModel.Current.Navigation.Navigate(new NavigationItem<StoreView>());
                    }
                });

            }
        }

        /// <summary>
        /// Unlike StoreCommand, this navigates only when a current item exists and is not a
        /// LibraryView, so with no current item a click does nothing. A ReadingView counts as
        /// another view, so a click while reading opens the library.
        /// </summary>
        public ICommand LibraryCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    if (!AuthenticationModel.Current.HasCredentials)
                    {
                        return;
                    }

                    if (ApplicationModel.Current.Navigation.CurrentItem != null && ApplicationModel.Current.Navigation.CurrentItem.Type != typeof(LibraryView))
                    {
                        ApplicationModel.Current.Navigation.Navigate(new NavigationItem<LibraryView>());
                    }
                });
            }
        }

        public ICommand GetStartedCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    ApplicationModel.Current.Navigation.Navigate(new NavigationItem<GetStartedView>());
                });
            }
        }

        public ICommand SettingsCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    DialogViewModel.Instance.Navigate(new NavigationItem<SettingsView>(new object()));
                });
            }
        }

        public ICommand KeyboardHelpCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Opens the same SettingsView as SettingsCommand, but passes the upper-cased
                    // text looked up for settings_view_key_commands as the navigation parameter
                    // instead of a bare object.
                    DialogViewModel.Instance.Navigate(new NavigationItem<SettingsView>("settings_view_key_commands".Lookup().ToUpperInvariant()));
                });
            }
        }

        public ICommand ShoppingCartCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    DialogViewModel.Instance.Navigate(new NavigationItem<ShoppingCartView>(new object()));
                });
            }
        }

        public ICommand CartButtonLoadedCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // The as cast leaves the field null when the parameter is not a Button, and
                    // CartOffset then falls back to (0, 0).
                    _shoppingCartButton = param as Button;
                });
            }
        }

        /// <summary>
        /// Static, so it is shared by every header instance and the most recently loaded cart
        /// button wins; the static CartOffset reads it without an instance.
        /// </summary>
        static Button _shoppingCartButton;

        public ICommand CloseApplicationCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    System.Windows.Application.Current.MainWindow.Close();
                });
            }
        }

        public bool IsAccessibilityMode
        {
            get
            {
                return UserSettings.Instance.EnableAccessibleMode;
            }
        }

        public bool IsAuthenticated
        {
            get { return AuthenticationModel.Current.IsAuthenticated; }
        }

        /// <summary>
        /// False both for a missing cart or item list and for a cart whose line quantities add up
        /// to zero, for example items present but every quantity 0.
        /// </summary>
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

        public int ShoppingCartCount
        {
            get
            {
                if (ShoppingCart == null || ShoppingCart.Items == null)
                {
                    return 0;
                }

                // Adds every line quantity across all items, and items with no CartLineOut add 0.
                // Example: one item with lines of quantity 2 and 3 plus one item with a null
                // CartLineOut gives 5.
                return ShoppingCart.Items.Sum(item => {
                    if (item.CartLineOut != null)
                    {
                        return item.CartLineOut.Sum(lineItem => Convert.ToInt32(lineItem.Quantity));
                    }
                    else
                    {
                        return 0;
                    }
                });
            }
        }

        public ShoppingCart ShoppingCart
        {
            get
            {
                return StoreModel.Instance.CurrentShoppingCart;
            }
        }

        public static Point CartOffset
        {
            get
            {
                // The cart button's top-left corner in main-window coordinates; the window's corner
                // until CartButtonLoadedCommand has run.
                if (_shoppingCartButton == null)
                {
                    return new Point(0, 0);
                }
                // Computed on every read rather than cached, so the result reflects the button's
                // position in the current layout.
                return _shoppingCartButton.TransformToVisual(System.Windows.Application.Current.MainWindow).Transform(new Point(0, 0));
            }
        }

        public string Title
        {
            get { return ApplicationModel.Current.Title; }
        }
        public string Subtitle
        {
            get { return ApplicationModel.Current.Subtitle; }
        }
        public bool IsBusy
        {
            get { return ApplicationModel.Current.IsBusy; }
        }

        /// <summary>
        /// Because these subscriptions are made at construction, title, subtitle, busy, login,
        /// logout and accessibility changes reach the header even before Initialize runs.
        /// </summary>
        public MainHeaderViewModel()
        {
            ApplicationModel.Current.TitleChanged += (s, e) => NotifyPropertyChanged(() => Title);
            ApplicationModel.Current.SubtitleChanged += (s, e) => NotifyPropertyChanged(() => Subtitle);
            ApplicationModel.Current.IsBusyChanged += (s, e) => NotifyPropertyChanged(() => IsBusy);

            AuthenticationModel.Current.LoginCompleted += OnLoginCompleted;
            AuthenticationModel.Current.LogoutCompleted += OnLogoutCompleted;
            UserSettings.Instance.PropertyChanged += this.OnUserSettingsPropertyChanged;
        }

        public override void Initialize()
        {
            // The handlers are attached before the current states are pushed below, so changes
            // after this point go through the events and the direct calls cover the state as it
            // already is.
            base.Initialize();

            InvalidateLoginState();

            ConnectionHelper.IsConnectedChanged += OnIsConnectedChanged;
            System.Windows.Application.Current.MainWindow.StateChanged += OnStateChanged;
            ApplicationModel.Current.Navigation.Navigating += OnNavigating;
            
            StoreModel.Instance.AddBookToCartCompleted += OnAddToCartCompleted;
            StoreModel.Instance.RemoveBookFromCartCompleted += OnRemoveBookFromCartCompleted;
            StoreModel.Instance.RetrieveShoppingCartCompleted += OnShoppingCartRetrieved;
            StoreModel.Instance.CheckoutExCompleted += OnCheckoutCompleted;
            StoreModel.Instance.ChangeBookCountCompleted += OnShoppingCartChanged;
            // With no current item yet, the selected-view state is left for OnNavigating to set on
            // the first navigation.
            if (ApplicationModel.Current.Navigation.CurrentItem != null)
            {
                InvalidateNavigationState(ApplicationModel.Current.Navigation.CurrentItem.Type);
            }
            // Called with null arguments to send the maximize state for the current window state;
            // the handler reads neither argument.
            OnStateChanged(null, null);
            // The first navigation comes before these subscriptions, so the shopping and
            // connection states are set once here as well.
            InvalidateShoppingState();
            OnIsConnectedChanged(null, null);
        }
        private void OnShoppingCartChanged(Object sender, EventArgs e)
        {
            this.OnCartChanged();
        }
        /// <summary>
        /// Pairs with Initialize; after it runs the header stops reacting to connectivity, window,
        /// navigation, store, login, logout and settings events.
        /// </summary>
        public override void Release()
        {
            ConnectionHelper.IsConnectedChanged -= OnIsConnectedChanged;
            AuthenticationModel.Current.LoginCompleted -= OnLoginCompleted;
            AuthenticationModel.Current.LogoutCompleted -= OnLogoutCompleted;
            System.Windows.Application.Current.MainWindow.StateChanged -= OnStateChanged;
            StoreModel.Instance.RetrieveShoppingCartCompleted -= OnShoppingCartRetrieved;
            StoreModel.Instance.AddBookToCartCompleted -= OnAddToCartCompleted;
            StoreModel.Instance.RemoveBookFromCartCompleted -= OnRemoveBookFromCartCompleted;
            StoreModel.Instance.CheckoutExCompleted -= OnCheckoutCompleted;
            StoreModel.Instance.ChangeBookCountCompleted -= OnShoppingCartChanged;

            ApplicationModel.Current.Navigation.Navigating -= OnNavigating;
            UserSettings.Instance.PropertyChanged -= this.OnUserSettingsPropertyChanged;
        }

        /// <summary>
        /// When connected, sends Internet. When disconnected, sends NoInternet only if the services
        /// proxy is not in use; with the proxy in use nothing is sent and the previous connectivity
        /// state remains.
        /// </summary>
        private void OnIsConnectedChanged(object sender, EventArgs e)
        {
            if (ConnectionHelper.IsConnected)
            {
                NotifyStateChanged("Internet");
            }
            else if (!Platform.Instance.MirevexServicesUrls.UseMirevexServicesProxy)
            {
                NotifyStateChanged("NoInternet");
            }
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            // A maximized window sends MaximizeDown; both Normal and Minimized send MaximizeUp.
            if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                NotifyStateChanged(MaximizeStates.MaximizeDown);
            }
            else
            {
                NotifyStateChanged(MaximizeStates.MaximizeUp);
            }
        }

        /// <summary>
        /// Login and logout refresh the login state and the IsAuthenticated binding in the same
        /// way; the content of LoginEventArgs is not read.
        /// </summary>
        private void OnLoginCompleted(object sender, LoginEventArgs e)
        {
            InvalidateLoginState();
            NotifyPropertyChanged(() => IsAuthenticated);
        }
        private void OnLogoutCompleted(object sender, EventArgs e)
        {
            InvalidateLoginState();
            NotifyPropertyChanged(() => IsAuthenticated);
        }
        private void OnRemoveBookFromCartCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            this.OnCartChanged();
        }
        private void OnAddToCartCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            this.OnCartChanged();
        }
        private void OnCheckoutCompleted(object sender, EventArgs e)
        {
            OnCartChanged();
        }

        /// <summary>
        /// Raises both cart properties because both are derived from the same cart and neither is
        /// stored.
        /// </summary>
        private void OnCartChanged()
        {
            this.NotifyPropertyChanged(() => ShoppingCartHasItems);
            this.NotifyPropertyChanged(() => this.ShoppingCartCount);
        }
        private void InvalidateLoginState()
        {
            System.Console.WriteLine("Auth: " + AuthenticationModel.Current.IsAuthenticated.ToString());
            if (AuthenticationModel.Current.IsAuthenticated)
            {
                NotifyStateChanged(LoginStates.LoggedIn);
            }
            else
            {
                NotifyStateChanged(LoginStates.LoggedOut);
            }
            // The cart notifications are handed to Execute.EndOfMessageLoop instead of being
            // raised directly within this call.
            Execute.EndOfMessageLoop(() =>
            {
                NotifyPropertyChanged(() => ShoppingCartHasItems);
                NotifyPropertyChanged(() => this.ShoppingCartCount);
            });
        }
        /// <summary>
        /// Shopping availability is sent on every navigation, and once from Initialize.
        /// </summary>
        private void OnNavigating(object sender, TORVALIX.Navigation.NavigationEventArgs e)
        {
            InvalidateNavigationState(e.Item.Type);
            InvalidateShoppingState();
        }
        /// <summary>
        /// Depends only on Platform.Instance.HideShoppingCapability and not on the current view:
        /// true sends ShoppingNotAvailable, false sends ShoppingAvailable.
        /// </summary>
        private void InvalidateShoppingState()
        {
            if (Platform.Instance.HideShoppingCapability)
            {
                NotifyStateChanged(ShoppingAvailableState.ShoppingNotAvailable);
            }
            else
            {
                NotifyStateChanged(ShoppingAvailableState.ShoppingAvailable);
            }
        }
        /// <summary>
        /// Checks HasCredentials rather than IsAuthenticated. With credentials, LibraryView and
        /// ReadingView give LibrarySelected, and any other type, such as GetStartedView or
        /// StoreView, gives StoreSelected. Without credentials the type is ignored and None is
        /// sent.
        /// </summary>
        private void InvalidateNavigationState(Type currentType)
        {
            if (AuthenticationModel.Current.HasCredentials)
            {
                if (currentType == typeof(LibraryView) || currentType == typeof(ReadingView))
                {
                    NotifyStateChanged(ViewSelectionStates.LibrarySelected);
                }
                else
                {
                    NotifyStateChanged(ViewSelectionStates.StoreSelected);
                }
            }
            else
            {
                NotifyStateChanged(ViewSelectionStates.None);
            }
        }

        private void OnShoppingCartRetrieved(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // A failed retrieval or an unauthenticated user skips both notifications, so the
            // previously shown values remain.
            if (e.Error != null || !AuthenticationModel.Current.IsAuthenticated)
            {
                return;
            }
            else
            {
                NotifyPropertyChanged(() => ShoppingCartCount);
                NotifyPropertyChanged(() => ShoppingCartHasItems);
                // The count is raised first; the cart message becomes visible only when the
                // retrieved cart is non-empty.
                if (ShoppingCartHasItems)
                {
                    NotifyStateChanged(ShoppingCartStates.CartMessageVisible);
                }
            }
        }

        void OnUserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the literal property name, so a rename of EnableAccessibleMode in
            // UserSettings would stop this notification without any error.
            if (e.PropertyName == "EnableAccessibleMode")
            {
                NotifyPropertyChanged(() => this.IsAccessibilityMode);
            }
        }
    }


}
