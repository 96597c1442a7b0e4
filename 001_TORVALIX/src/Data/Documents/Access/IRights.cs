namespace TORVALIX.Data.Documents.Access
{
    /// <summary>
    /// What the publisher allows a reader to do with a book's text.
    /// </summary>
    public interface IRights
    {
        /// <summary>
        /// True when text may be copied.
        /// </summary>
        bool CopyAndPaste { get; }

        /// <summary>
        /// Share of the book's words (0 to 100) that may be copied or exported.
        /// </summary>
        int AllowedPercentage { get; }

        /// <summary>
        /// True when pages and notes may be printed.
        /// </summary>
        bool PrintPages { get; }

        /// <summary>
        /// Share of the book's words (0 to 100) that may be printed.
        /// </summary>
        int AllowedPercentagePrint { get; }

        /// <summary>
        /// Number of words in the book, the base of both shares.
        /// </summary>
        int BookTotalWords { get; }

        /// <summary>
        /// True when the book may be read aloud by speech synthesis.
        /// </summary>
        bool IsTextToSpeechEnabled { get; }
    }
}
