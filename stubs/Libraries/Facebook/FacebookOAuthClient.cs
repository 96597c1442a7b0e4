// Stand-in for Facebook.FacebookOAuthClient (Facebook C# SDK 5.x), with only the members the
// program calls. No Facebook server is reached: the login address is the login-success redirect
// itself, carrying a code made from the app id, and the code is exchanged locally for a token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web;

namespace Facebook
{
    /// <summary>
    /// Signs a user in to a Facebook app and exchanges the login code for an access token.
    /// </summary>
    public class FacebookOAuthClient
    {
        private const string LoginSuccessUrl = "http://www.facebook.com/connect/login_success.html";

        /// <summary>
        /// Raised when <see cref="ExchangeCodeForAccessTokenAsync"/> ends; the result data holds
        /// access_token first.
        /// </summary>
        public event EventHandler<FacebookApiEventArgs> ExchangeCodeForAccessTokenCompleted;

        /// <summary>
        /// Gets or sets the app id.
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Gets or sets the app secret.
        /// </summary>
        public string AppSecret { get; set; }

        /// <summary>
        /// Gets the address the login browser opens, with the given query parameters.
        /// </summary>
        public Uri GetLoginUrl(IDictionary<string, object> parameters)
        {
            var query = parameters.Select(p => p.Key + "=" + Uri.EscapeDataString(Convert.ToString(p.Value)));
            return new Uri(LoginSuccessUrl + "?" + string.Join("&", query) + "&code=" + Uri.EscapeDataString("standin-" + AppId));
        }

        /// <summary>
        /// Reads the code from the login redirect address.
        /// </summary>
        public FacebookOAuthResult ParseResult(string url)
        {
            var uri = new Uri(url);
            return new FacebookOAuthResult { Code = HttpUtility.ParseQueryString(uri.Query)["code"] };
        }

        /// <summary>
        /// Exchanges a login code for an access token on a worker thread.
        /// </summary>
        public void ExchangeCodeForAccessTokenAsync(string code)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var data = new JsonObject();
                data.Add("access_token", code + "-token");
                var handler = ExchangeCodeForAccessTokenCompleted;
                if (handler != null)
                {
                    handler(this, new FacebookApiEventArgs(null, data));
                }
            });
        }
    }
}
