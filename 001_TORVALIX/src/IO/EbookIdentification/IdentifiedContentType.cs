namespace TORVALIX.IO.EbookIdentification
{
    /// <summary>
    /// Kind of e-book file found by looking at its content.
    /// </summary>
    public enum IdentifiedContentType
    {
        /// <summary>Not recognised.</summary>
        Unknown,
        /// <summary>XPS package.</summary>
        Xps,
        /// <summary>EPUB package.</summary>
        Epub,
        /// <summary>PDF document.</summary>
        Pdf
    }
}
