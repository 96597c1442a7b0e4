/*
 * Runs a Facebook OAuth sign-in inside an embedded browser and stores the resulting access token
 * and user name in user settings. The constructor builds the OAuth client and sends the lazily
 * created browser to the login page. OnNavigating watches for the success page and asks to
 * exchange the returned code for a token. When that exchange completes, a background worker
 * fetches the user's profile and closes the dialog. Release undoes both event subscriptions and
 * blanks the browser.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

using Facebook;

using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;
using TORVALIX.Configuration;

namespace TORVALIX.Mirevex.Windows.Views.Shared {
    public class FacebookConnectView : ApplicationView {
        public FacebookConnectView() {
            DefaultStyleKey = typeof(FacebookConnectView);
            DataContext = new FacebookConnectViewModel();
        }
    }

    public class FacebookConnectViewModel : ApplicationViewModel {
        static private string _loginSuccessUrl = "http://www.facebook.com/connect/login_success.html";

        public FacebookConnectViewModel() {
            _oauthClient = new FacebookOAuthClient() { AppId = Platform.Instance.FacebookAppId, AppSecret = Platform.Instance.FacebookAppSecret };
            _oauthClient.ExchangeCodeForAccessTokenCompleted += new EventHandler<FacebookApiEventArgs>(OnExchangeCodeForAccessTokenCompleted);

            // Reading Browser creates the WebBrowser and hooks OnNavigating before the login page
            // loads, so the later redirect to the success page is seen; LoginUrl needs the client
            // built on the line above.
            Browser.Navigate(LoginUrl);
        }

        public override void Release() {
            base.Release();
            // Unhooking first keeps the blank-page navigation below from reaching OnNavigating.
            _browser.Navigating -= OnNavigating;
            _browser.NavigateToString("<html></html>");
            _browser.Visibility = Visibility.Hidden;
            _oauthClient.ExchangeCodeForAccessTokenCompleted -= OnExchangeCodeForAccessTokenCompleted;
        }

        public ICommand NextPageCommand {
            get { return new RelayCommand(param => { return; }); }
        }

        public WebBrowser Browser {
            get {
                if (_browser == null) {
                    _browser = new WebBrowser();
                    _browser.Navigating += new NavigatingCancelEventHandler(OnNavigating);
                }

                return _browser;
            }
        }

        public Uri LoginUrl {
            get {
                // Builds a new address on each read; response_type code means the success page
                // receives a code that still has to be exchanged for a token.
                var parameters = new Dictionary<string, object>();
                parameters["response_type"] = "code";
                parameters["display"] = "popup";
                parameters["scope"] = "publish_stream user_about_me offline_access";

                return _oauthClient.GetLoginUrl(parameters);
            }
        }

        #region Event Handlers
        private void OnNavigating(object sender, NavigatingCancelEventArgs e) {
            if (e.Uri != null) {
                // url should start with http://www.facebook.com/connect/login_success.html
                var request = e.Uri.ToString();
                if (request.StartsWith(_loginSuccessUrl)) {
                    _browser.NavigateToString("<html></html>");
                    _browser.Visibility = Visibility.Hidden;
                    var result = _oauthClient.ParseResult(request);
                    // A failed result closes the dialog without storing anything; a success
                    // disables the view while the code is exchanged asynchronously.
                    if (result.IsSuccess) {
                        NotifyStateChanged(LoadingStates.disabled, true);
                        _oauthClient.ExchangeCodeForAccessTokenAsync(result.Code);
                    } else {
                        DialogViewModel.Instance.NavigateBackOrClose();
                    }
                }
            }
        }

        private void OnExchangeCodeForAccessTokenCompleted(object sender, FacebookApiEventArgs e) {
            NotifyStateChanged(LoadingStates.buttonsOnly, true);

            // The first entry of the result object is taken as the access token and saved before
            // the profile request, which is signed with it.
            var data = (JsonObject)e.GetResultData();
            UserSettings.Instance.FacebookAccessToken = (string)data[0];

            // use the new-found credentials to get the current user data
            FacebookClient client = new FacebookClient(UserSettings.Instance.FacebookAccessToken);
            BackgroundWorker worker = new BackgroundWorker();
            // The profile call runs off the UI thread, so closing the dialog has to go back
            // through Execute.OnUIThread.
            worker.DoWork += (s, args) => {
                dynamic me = client.Get("me");
                UserSettings.Instance.FacebookUsername = me.name;
                Execute.OnUIThread(() => DialogViewModel.Instance.NavigateBackOrClose());
            };

            worker.RunWorkerCompleted += (s, args) => {
                // An exception thrown in DoWork lands here as args.Error, is logged, and still
                // closes the dialog; the user name is left unchanged.
                if (args.Error != null) {
                    TORVALIX.Diagnostics.LogHelper.WriteToLog(args.Error);
                    Execute.OnUIThread(() => DialogViewModel.Instance.NavigateBackOrClose());
                }
            };

            worker.RunWorkerAsync();
        }
        #endregion

        #region Private fields
        private FacebookOAuthClient _oauthClient;
        private WebBrowser _browser;
        #endregion
    }
}
