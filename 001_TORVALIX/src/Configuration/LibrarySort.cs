namespace TORVALIX.Configuration
{
    /// <summary>
    /// The order of the books in the library.
    /// </summary>
    public enum LibrarySort
    {
        /// <summary>
        /// By author.
        /// </summary>
        Author,

        /// <summary>
        /// By author, last name first.
        /// </summary>
        LastNameStyled,

        /// <summary>
        /// Most recently opened first.
        /// </summary>
        Recent,

        /// <summary>
        /// By title.
        /// </summary>
        Title,

        /// <summary>
        /// By purchase date.
        /// </summary>
        PurchaseDate,
    }
}
