namespace TORVALIX.ImageCovers
{
    /// <summary>
    /// Size of a cover image. The name goes into the cover URL's Size letter and into the cache
    /// file name of sizes other than Large.
    /// </summary>
    public enum CoverSize
    {
        /// <summary>Small cover.</summary>
        Small,
        /// <summary>Medium cover.</summary>
        Medium,
        /// <summary>Large cover.</summary>
        Large
    }
}
