using System;

namespace TORVALIX.Logging
{
    /// <summary>
    /// Carries a logged item to listeners.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogEventArgs"/> class.
        /// </summary>
        public LogEventArgs(LogItem item)
        {
            Item = item;
        }

        /// <summary>Gets the logged item.</summary>
        public LogItem Item { get; private set; }
    }
}
