/*
 * Runs a Twitter OAuth sign-in in an embedded browser and saves the access token and secret to
 * user settings. The constructor fetches a request token on a background thread, then returns to
 * the UI thread to open the authorization page. After each navigation, the page is read for a
 * verification code, which another background worker trades for the access token. Any failure
 * along the way shows a message and closes the dialog through CloseWithError.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

using TweetSharp;

using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Shared;
using TORVALIX.Configuration;
using TORVALIX.Windows.Media.Animation;

namespace TORVALIX.Mirevex.Windows.Views.Shared {
    public class TwitterConnectView : ApplicationView {
        public TwitterConnectView() {
            DefaultStyleKey = typeof(TwitterConnectView);
            DataContext = new TwitterConnectViewModel();
        }
    }

    public class TwitterConnectViewModel : ApplicationViewModel {
        public TwitterConnectViewModel() {
            _service = new TwitterService(Platform.Instance.TwitterAppId, Platform.Instance.TwitterAppSecret);
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => {
                try {
                    _requestToken = _service.GetRequestToken();
                } catch (Exception ex) {
                    CloseWithError(ex);
                    return;
                }
                // LoginUrl returns null until _requestToken is set, so the browser is only
                // navigated after the token request has succeeded.
                Execute.OnUIThread(() => {
                    NotifyStateChanged(LoadingStates.buttonsOnly, true);
                    Browser.Navigate(LoginUrl);
                });
            };
            worker.RunWorkerAsync();
        }

        public override void Release() {
            base.Release();
            // Unhooks OnNavigated before blanking the page, so the blank-page navigation is not
            // scanned for a code.
            _browser.Navigated -= OnNavigated;
            _browser.NavigateToString("<html></html>");
            _browser.Visibility = Visibility.Hidden;
        }

        public ICommand NextPageCommand {
            get { return new RelayCommand(param => { return; }); }
        }

        public WebBrowser Browser {
            get {
                if (_browser == null) {
                    _browser = new WebBrowser();
                    _browser.Navigated += new NavigatedEventHandler(OnNavigated);
                }

                return _browser;
            }
        }

        public Uri LoginUrl {
            get {
                if (_requestToken != null) {
                    return _service.GetAuthorizationUri(_requestToken);
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// A failed token request shows its message and closes the dialog, storing nothing.
        /// </summary>
        private static void CloseWithError(Exception ex) {
            // Callers run inside BackgroundWorker.DoWork, so both the message box and the dialog
            // navigation are posted to the UI thread.
            Execute.OnUIThread(() => {
                MessageBox.Show(ex.Message);
                DialogViewModel.Instance.NavigateBackOrClose();
            });
        }

        #region Event Handlers
        private void OnNavigated(object sender, NavigationEventArgs e) {
            // The page is read 200 ms after each completed navigation, via AnimationHelper.Delay;
            // a page without a non-empty code leaves the browser as it is.
            if (e.Uri != null &&
                _browser.Document != null) {
                AnimationHelper.DelayDelegate timerCallback = () => {
                    dynamic document = _browser.Document;
                    var html = document.documentElement.OuterHtml;
                    var code = GetVerificationCode(html);
                    if (!String.IsNullOrEmpty(code)) {
                        _browser.NavigateToString("<html></html>");
                        _browser.Visibility = Visibility.Hidden;
                        NotifyStateChanged(LoadingStates.disabled, true);

                        // The code exchange runs off the UI thread. If GetAccessToken throws,
                        // neither the token nor its secret is written; on success both are saved
                        // before the dialog closes.
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += (s, args) => {
                            try {
                                OAuthAccessToken accessToken = _service.GetAccessToken(_requestToken, code);
                                UserSettings.Instance.TwitterAccessToken = accessToken.Token;
                                UserSettings.Instance.TwitterTokenSecret = accessToken.TokenSecret;
                            } catch (Exception ex) {
                                CloseWithError(ex);
                                return;
                            }
                            Execute.OnUIThread(() => DialogViewModel.Instance.NavigateBackOrClose());
                        };
                        worker.RunWorkerAsync();
                    }
                };

                AnimationHelper.Delay(TimeSpan.FromMilliseconds(200), timerCallback);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the text between the first &lt;code&gt; tag and the next &lt;/code&gt;, or null.
        /// For &lt;p&gt;&lt;code&gt;1234&lt;/code&gt;&lt;/p&gt;, &lt;code&gt; is at 3, so beginPos
        /// is 9, &lt;/code&gt; is at 13, and the result is 1234 (length 13 - 9). Empty html or an
        /// empty code gives null. A missing closing tag makes the length negative, Substring
        /// throws, and the catch leaves null.
        /// </summary>
        private string GetVerificationCode(string html) {
            if (!String.IsNullOrEmpty(html)) {
                try {
                    // find the beginning of the verification code which is in a <code> tag
                    var beginPos = html.IndexOf("<code>") + 6;
                    // find the end of the code tag
                    var endPos = html.IndexOf("</code>", beginPos);
                    // extract the verification code
                    var verificationCode = html.Substring(beginPos, endPos - beginPos);
                    if (verificationCode.Length > 0) {
                        return verificationCode;
                    }
                } catch {
                }
            }

            return null;
        }
        #endregion

        #region Private fields
        private TwitterService _service;
        private OAuthRequestToken _requestToken;
        private WebBrowser _browser;
        #endregion
    }
}
