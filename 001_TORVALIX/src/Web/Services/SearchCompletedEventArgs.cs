using System;

namespace TORVALIX.Web.Services
{
    /// <summary>
    /// Outcome of a book source's search: a result, an error, or a cancelled search.
    /// </summary>
    public class SearchCompletedEventArgs : EventArgs
    {
        /// <summary>Gets or sets the books found.</summary>
        public SearchResult Result { get; set; }

        /// <summary>Gets or sets the error that ended the search.</summary>
        public Exception Error { get; set; }

        /// <summary>Gets or sets whether the search was cancelled.</summary>
        public bool IsCanceled { get; set; }
    }
}
