// Stand-in for TweetSharp.TwitterService, with only the members the program calls. No Twitter
// server is reached and nothing is posted: the authorisation page is a local file that shows the
// verifier in a <code> element, tokens are made from the app key, and a tweet is accepted only
// with an access token and secret.
using System;
using System.IO;

namespace TweetSharp
{
    /// <summary>
    /// Signs a user in to a Twitter app by OAuth and sends tweets.
    /// </summary>
    public class TwitterService
    {
        private readonly string _consumerKey;
        private string _token;
        private string _tokenSecret;

        /// <summary>
        /// Creates the service for an app key and secret.
        /// </summary>
        public TwitterService(string consumerKey, string consumerSecret)
        {
            _consumerKey = consumerKey;
        }

        /// <summary>
        /// Gets a request token for the browser sign-in.
        /// </summary>
        public OAuthRequestToken GetRequestToken()
        {
            return new OAuthRequestToken { Token = Guid.NewGuid().ToString("N"), TokenSecret = _consumerKey };
        }

        /// <summary>
        /// Gets the page where the user authorises the request token and reads the verifier.
        /// </summary>
        public Uri GetAuthorizationUri(OAuthRequestToken requestToken)
        {
            var page = Path.Combine(Path.GetTempPath(), "twitter-authorize-" + requestToken.Token + ".html");
            File.WriteAllText(page, "<html><body><code>" + requestToken.Token.Substring(0, 7) + "</code></body></html>");
            return new Uri(page);
        }

        /// <summary>
        /// Exchanges the authorised request token and its verifier for an access token; null
        /// when the verifier does not belong to the token.
        /// </summary>
        public OAuthAccessToken GetAccessToken(OAuthRequestToken requestToken, string verifier)
        {
            if (verifier == null || !requestToken.Token.StartsWith(verifier))
            {
                return null;
            }

            return new OAuthAccessToken { Token = requestToken.Token, TokenSecret = verifier + _consumerKey };
        }

        /// <summary>
        /// Uses a stored access token for the calls that follow.
        /// </summary>
        public void AuthenticateWith(string token, string tokenSecret)
        {
            _token = token;
            _tokenSecret = tokenSecret;
        }

        /// <summary>
        /// Sends a tweet; null when no access token is set.
        /// </summary>
        public TwitterStatus SendTweet(string status)
        {
            if (string.IsNullOrEmpty(_token) || string.IsNullOrEmpty(_tokenSecret))
            {
                return null;
            }

            return new TwitterStatus { Text = status };
        }
    }
}
