namespace TORVALIX.Data
{
    /// <summary>
    /// Format of a book edition, as books and alternate formats name it (mixed case) and as the
    /// store's data names it (upper case). The store's names for the same formats are the same
    /// values, so EBOOK is eBook, HARDBACK Hardcover, TEXTBOOK Paperback and CD Audiobook.
    /// </summary>
    public enum BookDataTypeCode
    {
        /// <summary>Unknown format.</summary>
        Unknown,
        /// <summary>E-book.</summary>
        eBook,
        /// <summary>Paperback.</summary>
        Paperback,
        /// <summary>Hardcover.</summary>
        Hardcover,
        /// <summary>Audio book.</summary>
        Audiobook,
        /// <summary>Board book.</summary>
        BoardBook,
        /// <summary>Mini book.</summary>
        Mini,
        /// <summary>Wall calendar or chart.</summary>
        Wall,
        /// <summary>Reinforced binding.</summary>
        Reinforced,
        /// <summary>Puzzle.</summary>
        Puzzle,
        /// <summary>Toy.</summary>
        Toy,
        /// <summary>Bath book.</summary>
        BathBook,
        /// <summary>Cards.</summary>
        Cards,
        /// <summary>Booklet.</summary>
        Booklet,
        /// <summary>Store data: store item.</summary>
        Store,
        /// <summary>Store data: synthetic item.</summary>
        Synthetic,
        /// <summary>Store data: magazine.</summary>
        TEXTMAGAZINE,
        /// <summary>Store data: newspaper.</summary>
        TEXTNEWSPAPER,
        /// <summary>Store data: e-book.</summary>
        EBOOK = eBook,
        /// <summary>Store data: EPUB e-book.</summary>
        EPUB = eBook,
        /// <summary>Store data: hardback.</summary>
        HARDBACK = Hardcover,
        /// <summary>Store data: printed book.</summary>
        TEXTBOOK = Paperback,
        /// <summary>Store data: CD.</summary>
        CD = Audiobook
    }
}
