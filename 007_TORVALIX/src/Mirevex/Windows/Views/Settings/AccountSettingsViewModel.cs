/*
 * Backs the account settings screen. It exposes the signed-in state and current user from
 * AuthenticationModel.Current and the remember-password flag held in UserSettings. It also offers
 * commands that sign out, change the password, deregister the device, open billing details or open
 * a web page. Every command getter builds a new RelayCommand on each read. The constructor
 * subscribes to login and logout events so IsSignedIn and IsSignedOut are re-announced, and those
 * handlers stay attached to AuthenticationModel.Current until Release removes them. OnReveal picks
 * a visual state from whether the platform hides shopping.
 */
namespace TORVALIX.Mirevex.Windows.Views.Settings
{
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Input;
    using ObvoRa;
    using TORVALIX.Mirevex.Windows.Views.GetStarted;
    using TORVALIX.Mirevex.Windows.Views.Store;
    using TORVALIX.Configuration;
    using TORVALIX.Data;
    using TORVALIX.Globalization;
    using TORVALIX.Models;
    using TORVALIX.Navigation;
    using TORVALIX.Security;
    using TORVALIX.Windows;
    using TORVALIX.Windows.Controls;
    using TORVALIX.Windows.Views;
    using TORVALIX.Windows.Views.Shared;

    public class AccountSettingsViewModel : ApplicationViewModel
    {
        /// <summary>
        /// Opened in the default browser by GoToBookVault through Process.Start.
        /// </summary>
        private const string MirevexDigitalLockerUri = @"https://www.library-locker.example/";

        /// <summary>
        /// Values handed to NotifyStateChanged by OnReveal to choose between the shopping and
        /// no-shopping states.
        /// </summary>
        private enum ShoppingAvailableState
        {
            ShoppingNotAvailable,
            ShoppingAvailable
        }

        /// <summary>
        /// Logs out, clears the password held in UiState, closes or steps back the current dialog,
        /// then navigates the application to GetStartedView.
        /// </summary>
        public ICommand SignOut
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        AuthenticationModel.Current.Logout();
                        // Cleared right after logout so the earlier password no longer stays in
                        // UiState.
                        UiState.Instance.Password = "";
                        DialogViewModel.Instance.NavigateBackOrClose();
                        // Runs after the dialog step, so the start view is reached through the
                        // application's navigation rather than the dialog's.
                        ApplicationModel.Current.Navigation.Navigate(new NavigationItem<GetStartedView>());
                    }
                );
            }
        }

        #region CurrentUser
        public ApplicationUser CurrentUser
        {
            get
            {
                return AuthenticationModel.Current.CurrentUser;
            }
        }
        #endregion CurrentUser

        #region RememberPassword

        /// <summary>
        /// Reads and writes UserSettings directly; the setter raises the change notice itself
        /// because nothing here listens to UserSettings.
        /// </summary>
        public bool RememberPassword
        {
            get
            {
                return UserSettings.Instance.RememberPassword;
            }

            set
            {
                UserSettings.Instance.RememberPassword = value;
                NotifyPropertyChanged(() => RememberPassword);
            }
        }
        #endregion RememberPassword

        #region IsSignedIn
        /// <summary>
        /// Gets whether we are currently signed in.
        /// </summary>
        public bool IsSignedIn
        {
            get { return AuthenticationModel.Current.IsAuthenticated; }
        }
        #endregion IsSignedIn

        #region IsSignedOut
        /// <summary>
        /// Gets whether we are currently signed out.
        /// </summary>
        public bool IsSignedOut
        {
            // Always the opposite of IsSignedIn; the login and logout handlers re-announce both
            // together.
            get { return !AuthenticationModel.Current.IsAuthenticated; }
        }
        #endregion IsSignedOut

        #region ChangePassword
        /// <summary>
        /// Gets a Command that navigates to the ChangePasswordView.
        /// </summary>
        public ICommand ChangePassword
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        DialogViewModel.Instance.Navigate(new NavigationItem<ChangePasswordView>());
                    }
                );
            }
        }

        #endregion ChangePassword

        #region DeauthorizeDevice

        /// <summary>
        /// Asks the LicenseStore on every read; nothing in this class raises a change notice for
        /// it, even after DeauthorizeDevice clears the store.
        /// </summary>
        public bool CanDeauthorizeDevice
        {
            get
            {
                return LicenseStore.Instance.IsDeviceRegistered();
            }
        }

        /// <summary>
        /// Closes or steps back the dialog, clears the local license store, then starts
        /// deregistration with the authority from BookVaultSettings and the token from LoginHelper,
        /// passing OnDeregistrationComplete as the callback.
        /// </summary>
        public ICommand DeauthorizeDevice
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        DialogViewModel.Instance.NavigateBackOrClose();
                        // The store is cleared before the deregistration request starts, so local
                        // licenses are already gone when it is sent.
                        LicenseStore.Instance.ClearStore();

                        DeviceDeregisterer deviceDeregisterer = new DeviceDeregisterer(BookVaultSettings.Current.SolmeliaAuthority);
                        deviceDeregisterer.DeregisterDeviceSOLMELIAAsync(LoginHelper.Instance.Token, OnDeregistrationComplete);
                    }
                );
            }
        }

        /// <summary>
        /// Callback for the deregistration request; it shows a localized alert saying the device is
        /// deauthorized.
        /// </summary>
        void OnDeregistrationComplete()
        {
            string message = LocalStringExtension.Lookup(@"settings_device_is_deauthorized");
            MessageDialog.Alert(message);
        }

        #endregion DeauthorizeDevice

        #region BillingDialog

        /// <summary>
        /// Opens the credit card dialog only when the store model reports a synced card; otherwise
        /// it shows the localized billing update error.
        /// </summary>
        public ICommand UpdateBillingInformation 
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        if (Models.StoreModel.Instance.HasCreditCardSynced)
                        {
                            // Stays null when no card is stored, and the dialog is then given
                            // null.
                            CreditCard creditCard = null;
                            if (StoreModel.Instance.CreditCard != null)
                            {
                                // The dialog receives a new CreditCard built from the stored one,
                                // not the stored instance itself.
                                creditCard = new CreditCard(StoreModel.Instance.CreditCard as CreditCard);
                            }

                            DialogViewModel.Instance.Navigate(new NavigationItem<Store.CreditCardDialogView>(creditCard, true));
                        }
                        else
                        {
                            MessageDialog.Alert(LocalizedStrings.Lookup("store_billing_update_error"));
                        }
                    }
                );
            }
        }
        #endregion BillingDialog

        public ICommand GoToBookVault
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        Process.Start(MirevexDigitalLockerUri);
                    }
                );
            }
        }

        /// <summary>
        /// Each subscription made here is removed again in Release.
        /// </summary>
        public AccountSettingsViewModel()
        {
            AuthenticationModel.Current.LoginCompleted += OnLoginCompleted;
            AuthenticationModel.Current.LogoutCompleted += OnLogoutCompleted;
        }

        public override void Release()
        {
            base.Release();

            AuthenticationModel.Current.LoginCompleted -= OnLoginCompleted;
            AuthenticationModel.Current.LogoutCompleted -= OnLogoutCompleted;
        }

        /// <summary>
        /// Runs on each reveal, so the state follows HideShoppingCapability as it is at the time
        /// the view is shown.
        /// </summary>
        public override void OnReveal()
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
        /// Both flags are announced because both derive from the same IsAuthenticated value.
        /// </summary>
        private void OnLoginCompleted(object sender, LoginEventArgs e)
        {
            NotifyPropertyChanged(() => IsSignedIn);
            NotifyPropertyChanged(() => IsSignedOut);
        }

        private void OnLogoutCompleted(object sender, EventArgs e)
        {
            NotifyPropertyChanged(() => IsSignedIn);
            NotifyPropertyChanged(() => IsSignedOut);
        }
    }
}
