// Stand-in for Facebook.FacebookOAuthResult (Facebook C# SDK 5.x), with only the members the
// program calls.
namespace Facebook
{
    /// <summary>
    /// What the login redirect carried: a code on success.
    /// </summary>
    public class FacebookOAuthResult
    {
        /// <summary>
        /// Gets whether the redirect carried a code.
        /// </summary>
        public bool IsSuccess
        {
            get { return !string.IsNullOrEmpty(Code); }
        }

        /// <summary>
        /// Gets the code to exchange for an access token.
        /// </summary>
        public string Code { get; internal set; }
    }
}
