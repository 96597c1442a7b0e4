namespace TORVALIX.Data
{
    /// <summary>
    /// Where a book is downloaded from. BookDownloader.Download asks the book vault only for
    /// <see cref="Bookshare"/>, the default, and downloads any other source from its own address.
    /// </summary>
    public enum BookSources
    {
        /// <summary>The book vault (the default for every book).</summary>
        Bookshare,
        /// <summary>Project Gutenberg; the file is fetched from the book's DownloadUri.</summary>
        Gutenberg
    }
}
