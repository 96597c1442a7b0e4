// Stand-in for TweetSharp.OAuthRequestToken, with only the members the program calls.
namespace TweetSharp
{
    /// <summary>
    /// The temporary token that the user authorises in the browser.
    /// </summary>
    public class OAuthRequestToken
    {
        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Gets or sets the token secret.
        /// </summary>
        public string TokenSecret { get; set; }
    }
}
