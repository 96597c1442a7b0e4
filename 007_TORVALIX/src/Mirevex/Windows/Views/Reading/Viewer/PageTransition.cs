namespace TORVALIX.Configuration
{
    /// <summary>
    /// The animation used to turn pages.
    /// </summary>
    public enum PageTransition
    {
        /// <summary>
        /// Pages slide across.
        /// </summary>
        Slide,

        /// <summary>
        /// Pages curl over.
        /// </summary>
        Curl,

        /// <summary>
        /// Pages flip over.
        /// </summary>
        Flip,

        /// <summary>
        /// Pages sweep across.
        /// </summary>
        Sweep,
    }
}
