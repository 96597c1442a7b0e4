// Stand-in for TweetSharp.OAuthAccessToken, with only the members the program calls.
namespace TweetSharp
{
    /// <summary>
    /// The user's lasting token and secret.
    /// </summary>
    public class OAuthAccessToken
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
