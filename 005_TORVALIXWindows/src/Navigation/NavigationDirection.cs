namespace TORVALIX.Navigation
{
    /// <summary>
    /// The direction of a move in the navigation history.
    /// </summary>
    public enum NavigationDirection
    {
        /// <summary>
        /// To a new item or forward in the history.
        /// </summary>
        Forward,

        /// <summary>
        /// Back in the history.
        /// </summary>
        Back
    }
}
