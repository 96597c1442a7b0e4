/*
 * Wraps an Exception for receivers; the reference is stored as passed, null included.
 */
using System;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class PartCacheErrorMessage
    {
        public Exception Error { get; private set; }

        public PartCacheErrorMessage(Exception error)
        {
            this.Error = error;
        }
    }
}
