namespace TORVALIX.Data
{
    /// <summary>
    /// Format of a book edition, as books and alternate formats name it (mixed case) and as the
    /// store's data names it (upper case).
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
        /// <summary>Store data: e-book.</summary>
        EBOOK,
        /// <summary>Store data: EPUB.</summary>
        EPUB,
        /// <summary>Store data: hardback.</summary>
        HARDBACK,
        /// <summary>Store data: printed book.</summary>
        TEXTBOOK,
        /// <summary>Store data: CD.</summary>
        CD,
        /// <summary>Store data: store item.</summary>
        Store,
        /// <summary>Store data: synthetic item.</summary>
        Synthetic,
        /// <summary>Store data: magazine.</summary>
        TEXTMAGAZINE,
        /// <summary>Store data: newspaper.</summary>
        TEXTNEWSPAPER
    }
}
