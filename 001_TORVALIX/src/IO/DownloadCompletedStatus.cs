namespace TORVALIX.IO
{
    /// <summary>
    /// Outcome of a library book's download.
    /// </summary>
    public enum DownloadCompletedStatus
    {
        /// <summary>The book is in the library.</summary>
        Succeeded,
        /// <summary>The download failed.</summary>
        FailedToDownload,
        /// <summary>The file arrived but could not be added to the library.</summary>
        FailedToImportXps,
        /// <summary>The user cancelled.</summary>
        Cancelled
    }
}
