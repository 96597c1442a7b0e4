namespace TORVALIX.Data.Documents.Settings
{
    /// <summary>
    /// Gives the notes stored in a book by older readers, converted to annotations.
    /// </summary>
    public interface IConvertedOldNoteProvider
    {
        /// <summary>
        /// The old note at the given index, or null past the last one.
        /// </summary>
        AnnotationInfo GetConvertedOldNote(int index);
    }
}
