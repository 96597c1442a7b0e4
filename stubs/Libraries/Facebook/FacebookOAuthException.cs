// Stand-in for Facebook.FacebookOAuthException (Facebook C# SDK 5.x): the error a Graph call
// gives when its access token is missing or refused.
using System;

namespace Facebook
{
    /// <summary>
    /// Raised (as the error of a completed call) when the access token is not accepted.
    /// </summary>
    public class FacebookOAuthException : Exception
    {
        /// <summary>
        /// Creates the error with its message.
        /// </summary>
        public FacebookOAuthException(string message)
            : base(message)
        {
        }
    }
}
