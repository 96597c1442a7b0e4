namespace TORVALIX
{
    /// <summary>
    /// How the pages of a book are shown.
    /// </summary>
    public enum PageViewType
    {
        /// <summary>
        /// The fixed pages as printed.
        /// </summary>
        Original,

        /// <summary>
        /// Reflowed text (the EPUB rendition of a book).
        /// </summary>
        FlowOptimized,

        /// <summary>
        /// Guided zoom: original pages zoomed block by block.
        /// </summary>
        ReadLogic
    }
}
