namespace TORVALIX.Windows
{
    /// <summary>
    /// How much the user interface animates.
    /// </summary>
    public enum AnimationLevel
    {
        /// <summary>
        /// No animations.
        /// </summary>
        None,

        /// <summary>
        /// The usual animations.
        /// </summary>
        Medium,
    }
}
