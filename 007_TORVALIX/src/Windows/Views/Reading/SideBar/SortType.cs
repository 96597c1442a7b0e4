namespace TORVALIX.Configuration
{
    /// <summary>
    /// Sort order of the highlights, notes and favorites panels. Each panel names the two orders
    /// its own way while the settings keep one preference type, so the names are aliases with
    /// equal values.
    /// </summary>
    public enum SortType
    {
        /// <summary>
        /// By the date the entry was added.
        /// </summary>
        Date,

        /// <summary>
        /// By the entry's place in the book.
        /// </summary>
        Page,

        /// <summary>Highlights panel name of <see cref="Date"/>.</summary>
        DateAdded = Date,

        /// <summary>Notes panel name of <see cref="Date"/>.</summary>
        ByDate = Date,

        /// <summary>Highlights panel name of <see cref="Page"/>.</summary>
        SortOrder = Page,

        /// <summary>Notes panel name of <see cref="Page"/>.</summary>
        ByPage = Page,
    }
}
