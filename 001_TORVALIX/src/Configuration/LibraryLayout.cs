namespace TORVALIX.Configuration
{
    /// <summary>
    /// How the library shows its books.
    /// </summary>
    public enum LibraryLayout
    {
        /// <summary>
        /// A list of books.
        /// </summary>
        List,

        /// <summary>
        /// A grid of covers.
        /// </summary>
        Thumbnail,

        /// <summary>Library view name of <see cref="Thumbnail"/>.</summary>
        Thumbnails = Thumbnail,
    }
}
