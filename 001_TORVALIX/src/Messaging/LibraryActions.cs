namespace TORVALIX.Messaging
{
    /// <summary>
    /// What a <see cref="LibraryActionMessage"/> asks the library to do.
    /// </summary>
    public enum LibraryActions
    {
        /// <summary>Add the book.</summary>
        Add,
        /// <summary>Remove the book.</summary>
        Remove,
        /// <summary>Delete the book the user chose (from the reading view).</summary>
        DeleteBookSelection
    }
}
