namespace TORVALIX.Windows
{
    /// <summary>
    /// The accessibility mode of the user interface.
    /// </summary>
    public enum AccessibilityMode
    {
        /// <summary>
        /// No accessibility mode.
        /// </summary>
        None,
    }
}
