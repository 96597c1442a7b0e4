namespace TORVALIX
{
    /// <summary>
    /// How read-aloud proceeds.
    /// </summary>
    public enum ReadingMode
    {
        /// <summary>
        /// Reading goes on from one unit to the next.
        /// </summary>
        Continuous,
    }
}
