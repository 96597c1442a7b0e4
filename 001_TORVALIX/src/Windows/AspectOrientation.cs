namespace TORVALIX.Windows
{
    /// <summary>
    /// The screen orientation the user interface follows.
    /// </summary>
    public enum AspectOrientation
    {
        /// <summary>
        /// Follows the screen.
        /// </summary>
        Auto,
    }
}
