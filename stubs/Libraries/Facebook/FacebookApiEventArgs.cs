// Stand-in for Facebook.FacebookApiEventArgs (Facebook C# SDK 5.x), with only the members the
// program calls.
using System;
using System.ComponentModel;

namespace Facebook
{
    /// <summary>
    /// The outcome of an asynchronous Graph or OAuth call.
    /// </summary>
    public class FacebookApiEventArgs : AsyncCompletedEventArgs
    {
        private readonly object _result;

        /// <summary>
        /// Creates the outcome from the call's result data or its error.
        /// </summary>
        public FacebookApiEventArgs(Exception error, object result)
            : base(error, false, null)
        {
            _result = result;
        }

        /// <summary>
        /// Gets the result data of the call (a <see cref="JsonObject"/>).
        /// </summary>
        public object GetResultData()
        {
            RaiseExceptionIfNecessary();
            return _result;
        }
    }
}
