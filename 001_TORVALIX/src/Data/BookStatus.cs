namespace TORVALIX.Data
{
    /// <summary>
    /// State of a library book as LibraryBook.UpdateStatus derives it. The library tile's
    /// names share the values LibraryBook sets.
    /// </summary>
    public enum BookStatus
    {
        /// <summary>Not on this computer and can be downloaded.</summary>
        Downloadable,
        /// <summary>Same as <see cref="Downloadable"/>.</summary>
        DownloadNeeded = Downloadable,
        /// <summary>Being downloaded.</summary>
        Downloading,
        /// <summary>On this computer and can be opened.</summary>
        Readable,
        /// <summary>Same as <see cref="Readable"/>.</summary>
        Ready = Readable,
        /// <summary>Neither readable nor downloadable (offline, or a pre-order).</summary>
        Unavailable,
        /// <summary>Same as <see cref="Unavailable"/>.</summary>
        Error = Unavailable
    }
}
