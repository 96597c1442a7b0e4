/*
 * Holds the shared login session. A process-wide Instance, created as a BTLoginHelper by the
 * static constructor, carries two login states, user details, a token and a timeout. It raises
 * property-change notifications on the WPF dispatcher so that bound UI can react to them.
 * Subclasses supply the sign-in through LoginBV, LogoutBV clears the session, and the static check
 * stops an action unless the user is signed in and the machine is online.
 */
using System;
using System.ComponentModel;
using System.Windows;
using TORVALIX;
using TORVALIX.Models;
using TORVALIX.Net;
using TORVALIX.Windows.Controls;

namespace TORVALIX.Security
{
    public abstract class LoginHelper : INotifyPropertyChanged
    {
        public abstract void LoginBV(string username, string password, string libraryId, string siteKey, IBookVaultSettings bookVaultSettings);

        private LoginState loginState;
        public LoginState LoginState
        {
            get { return this.loginState; }
            set
            {
                this.loginState = value;
                this.OnPropertyChanged("LoginState");
                // IsLoggedIn is computed from LoginState, so it is announced here as well, or
                // bindings to it would never refresh.
                this.OnPropertyChanged("IsLoggedIn");
            }
        }

        private BTLoginState btLoginState;
        public BTLoginState BTLoginState
        {
            get { return this.btLoginState; }
            set
            {
                this.btLoginState = value;
                this.OnPropertyChanged("BTLoginState");
            }
        }

        public bool IsLoggedIn
        {
            get { return this.LoginState == TORVALIX.Security.LoginState.LoggedIn; }
        }

        public bool IsBTLoggedIn
        {
            get { return this.BTLoginState == TORVALIX.Security.BTLoginState.LoggedIn; }
        }

        public string UserNum { get; set; }
        public string UserName { get; set; }
        public string UserEmail { get; set; }
        public string Token { get; set; }
        public DateTime Timeout { get; set; }

        public static LoginHelper Instance { get; set; }

        /// <summary>
        /// Instance starts as the BTLoginHelper created here, but its setter lets other code
        /// replace it.
        /// </summary>
        static LoginHelper()
        {
            Instance = new BTLoginHelper();
        }

        /// <summary>
        /// Clears the token, the user name and the timeout, and sets the state to LoggedOut. That
        /// state change raises the LoginState and IsLoggedIn notifications.
        /// </summary>
        public void LogoutBV()
        {
            this.Token = null;
            this.LoginState = LoginState.LoggedOut;
            this.UserName = null;
            this.Timeout = DateTime.MinValue;
        }

        /// <summary>
        /// BeginInvoke posts the event asynchronously to the UI dispatcher, whatever thread set the
        /// property. When there is no current Application, no notification is raised at all.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(
                        () =>
                        this.PropertyChanged(
                            this,
                            new PropertyChangedEventArgs(propertyName))));
            }
        }

        /// <summary>
        /// The event starts with an empty handler, so OnPropertyChanged can invoke it without a
        /// null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { };

        /// <summary>
        /// This method is used to verify that the user is signed in and that there is internet access 
        /// </summary>
        public static bool VerifySignedInAndInternetAccess()
        {
            // Sign-in is checked before connectivity, so a signed-out user sees only the sign-in
            // alert. Each failure shows exactly one alert and returns false.
            if (TORVALIX.Security.LoginHelper.Instance.IsLoggedIn)
            {
                if (!ConnectionHelper.IsConnected)
                {

                    String message = LocalStringExtension.Lookup("error_no_internet");
                    MessageDialog.Alert(message);

                    return false;
                }
            }
            else
            {
                MessageDialog.Alert(LocalStringExtension.Lookup("account_need_to_sign_in"));
                return false;

            }
            return true;
        }
    }
}
