namespace TORVALIX.Data
{
    /// <summary>
    /// Kind of attachment on a note.
    /// </summary>
    public enum NoteType
    {
        /// <summary>An image.</summary>
        Image,
        /// <summary>A link.</summary>
        Link
    }
}
