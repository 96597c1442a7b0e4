namespace TORVALIX
{
    /// <summary>
    /// The stretch of text read aloud at a time.
    /// </summary>
    public enum ReadingUnit
    {
        /// <summary>
        /// A paragraph at a time.
        /// </summary>
        Paragraph,
    }
}
