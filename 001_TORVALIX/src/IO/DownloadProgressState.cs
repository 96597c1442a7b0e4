namespace TORVALIX.IO
{
    /// <summary>
    /// Step of a book download that BookDownloader reports. The library tile's names share the
    /// values the downloader raises, so that progress, errors and the finished book reach it.
    /// </summary>
    public enum DownloadProgressState
    {
        /// <summary>The file transfer starts.</summary>
        DownloadStarted,
        /// <summary>Bytes arrive; ProgressPercentage holds the fraction done.</summary>
        Downloading,
        /// <summary>Same as <see cref="Downloading"/>.</summary>
        DownloadingBook = Downloading,
        /// <summary>The whole file is saved.</summary>
        DownloadFinished,
        /// <summary>Same as <see cref="DownloadFinished"/>.</summary>
        BookReady = DownloadFinished,
        /// <summary>The stored licences are searched for the book.</summary>
        CheckingLocalStore,
        /// <summary>Same as <see cref="CheckingLocalStore"/>.</summary>
        GettingBookInfo = CheckingLocalStore,
        /// <summary>A licence is requested from the DRM authority.</summary>
        AcquiringLicense,
        /// <summary>Same as <see cref="AcquiringLicense"/>.</summary>
        GettingBookLicense = AcquiringLicense,
        /// <summary>The file is converted.</summary>
        ConversionStarted,
        /// <summary>Same as <see cref="ConversionStarted"/>.</summary>
        ConvertingBook = ConversionStarted,
        /// <summary>The conversion is done.</summary>
        ConversionFinished,
        /// <summary>The download ended, with Error set when it failed.</summary>
        Completed,
        /// <summary>Same as <see cref="Completed"/>.</summary>
        Download_Complete = Completed,
        /// <summary>The download was cancelled.</summary>
        Cancelled
    }
}
