namespace TORVALIX.Navigation
{
    /// <summary>
    /// How a view is animated in and out.
    /// </summary>
    public enum NavigationTransition
    {
        /// <summary>
        /// A plain fade (the default).
        /// </summary>
        Fade,

        /// <summary>
        /// Shown and hidden at once.
        /// </summary>
        None,

        /// <summary>
        /// Scaled in and out.
        /// </summary>
        Scale,

        /// <summary>
        /// Slides in from the right and out to the left (going forward).
        /// </summary>
        SlideLeft,

        /// <summary>
        /// Slides in from the left and out to the right (going back).
        /// </summary>
        SlideRight
    }
}
