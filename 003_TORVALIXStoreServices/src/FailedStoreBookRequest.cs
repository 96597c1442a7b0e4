using System;

namespace TORVALIX.Store.Services
{
    /// <summary>
    /// A book whose lookup failed, with the reason.
    /// </summary>
    public class FailedStoreBookRequest
    {
        /// <summary>The error of the lookup.</summary>
        public Exception RequestException { get; set; }

        /// <summary>The ISBN looked up.</summary>
        public string ISBN { get; set; }
    }
}
