namespace TORVALIX.Data
{
    /// <summary>
    /// How much recorded audio a book has.
    /// </summary>
    public enum BookAudioType
    {
        /// <summary>No audio.</summary>
        UNAVAILABLE,
        /// <summary>Audio for part of the book.</summary>
        PARTIAL,
        /// <summary>Audio for the whole book.</summary>
        FULLBOOK
    }
}
