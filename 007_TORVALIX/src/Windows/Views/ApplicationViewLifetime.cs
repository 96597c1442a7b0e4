namespace TORVALIX.Windows.Views
{
    /// <summary>
    /// How long a view is kept once navigation leaves it.
    /// </summary>
    public enum ApplicationViewLifetime
    {
        /// <summary>
        /// Released when it is obscured or detached.
        /// </summary>
        Default,

        /// <summary>
        /// Kept and reused by the dialog and store navigation.
        /// </summary>
        Retained,

        /// <summary>
        /// Not released when obscured or detached, but not kept for reuse either.
        /// </summary>
        Semipersistent,

        /// <summary>
        /// Kept and reused by the settings navigation.
        /// </summary>
        FullyRetained
    }
}
