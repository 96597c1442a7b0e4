// Stand-in for TweetSharp.TwitterStatus, with only the members the program calls.
namespace TweetSharp
{
    /// <summary>
    /// A sent tweet.
    /// </summary>
    public class TwitterStatus
    {
        /// <summary>
        /// Gets or sets the tweet's text.
        /// </summary>
        public string Text { get; set; }
    }
}
