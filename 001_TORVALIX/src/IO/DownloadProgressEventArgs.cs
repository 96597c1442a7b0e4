using System;
using System.Threading.Tasks;

namespace TORVALIX.IO
{
    /// <summary>
    /// Event arguments for a Helper Task's progress event.
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        /// <summary>
        /// The state the Helper Task is currently in.
        /// </summary>
        public DownloadProgressState State { get; set; }

        /// <summary>
        /// If relevant, the percentage of progress made on the progressing task.
        /// </summary>
        public double? ProgressPercentage { get; set; }

        /// <summary>
        /// If applicable, the error that caused the task to not complete successfully.
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// For download progress, the total number of bytes downloaded to your device so far. Will be zero for status checks.
        /// </summary>
        public Int64 BytesReceived { get; set; }

        /// <summary>
        /// For download progress, the total number of bytes to be downloaded. Will be null for status checks.
        /// </summary>
        public Int64? TotalBytes { get; set; }
    }
}
