// Stand-in for Facebook.FacebookClient (Facebook C# SDK 5.x), with only the members the program
// calls. It posts nowhere: a call with a token answers from the token alone, a call without one
// fails with a FacebookOAuthException.
using System;
using System.Threading;

namespace Facebook
{
    /// <summary>
    /// Calls the Graph API with a user's access token.
    /// </summary>
    public class FacebookClient
    {
        private readonly string _accessToken;

        /// <summary>
        /// Raised when <see cref="PostAsync"/> ends.
        /// </summary>
        public event EventHandler<FacebookApiEventArgs> PostCompleted;

        /// <summary>
        /// Creates a client for an access token.
        /// </summary>
        public FacebookClient(string accessToken)
        {
            _accessToken = accessToken;
        }

        /// <summary>
        /// Reads a Graph object; "me" gives the signed-in user's id and name.
        /// </summary>
        public object Get(string path)
        {
            CheckToken();
            var data = new JsonObject();
            data.Add("id", _accessToken);
            data.Add("name", Environment.UserName);
            return data;
        }

        /// <summary>
        /// Posts to a Graph path on a worker thread; the post goes nowhere.
        /// </summary>
        public void PostAsync(string path, object parameters)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                Exception error = null;
                var data = new JsonObject();
                try
                {
                    CheckToken();
                    data.Add("id", _accessToken + "_" + Guid.NewGuid().ToString("N"));
                }
                catch (FacebookOAuthException e)
                {
                    error = e;
                }

                var handler = PostCompleted;
                if (handler != null)
                {
                    handler(this, new FacebookApiEventArgs(error, data));
                }
            });
        }

        private void CheckToken()
        {
            if (string.IsNullOrEmpty(_accessToken))
            {
                throw new FacebookOAuthException("An active access token must be used.");
            }
        }
    }
}
