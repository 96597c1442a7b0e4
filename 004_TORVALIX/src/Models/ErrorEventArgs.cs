using System;

namespace TORVALIX.Models
{
    /// <summary>
    /// Defines the error arguments that will be passed. It provides the Error that was logged.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The exception is stored unchecked, so Error may be null.
        /// </summary>
        public ErrorEventArgs(Exception ex)
        {
            this.Error = ex;
        }

        /// <summary>
        /// Gets the error.
        /// </summary>
        public Exception Error { get; private set; }
    }
}
