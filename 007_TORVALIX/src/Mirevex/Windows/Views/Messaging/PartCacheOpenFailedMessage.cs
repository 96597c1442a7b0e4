/*
 * Wraps an Exception for receivers; the reference is stored as passed, without a null check.
 */
using System;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class PartCacheOpenFailedMessage
    {
        public Exception Error { get; private set; }

        public PartCacheOpenFailedMessage(Exception error)
        {
            this.Error = error;
        }
    }
}
