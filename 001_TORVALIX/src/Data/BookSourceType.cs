namespace TORVALIX.Data
{
    /// <summary>
    /// Kind of file a book is delivered as.
    /// </summary>
    public enum BookSourceType
    {
        /// <summary>Store (BTS) book from the vault.</summary>
        BTS,
        /// <summary>EPUB book.</summary>
        EPUB,
        /// <summary>Free book downloaded from its own address.</summary>
        Free,
        /// <summary>Free book added from the store's free-book list.</summary>
        FreeBook,
        /// <summary>Full book with obfuscated content.</summary>
        Obfuscated_Full
    }
}
