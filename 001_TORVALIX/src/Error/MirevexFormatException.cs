namespace TORVALIX.Error
{
    /// <summary>
    /// Raised when a book file or one of its parts is not in the expected format.
    /// </summary>
    public class MirevexFormatException : MirevexException
    {
        public MirevexFormatException(string message) : base(message) { }

        /// <summary>
        /// True when the book's audio data was made in an obsolete format.
        /// </summary>
        public bool IsAudioDataObsolete { get; set; }

        /// <summary>
        /// True when the book's audio timing data points at words that do not exist.
        /// </summary>
        public bool IsAudioDataIncorrect { get; set; }

        /// <summary>
        /// True when the book was added by the user rather than downloaded from the library.
        /// </summary>
        public bool IsSideLoaded { get; set; }
    }
}
