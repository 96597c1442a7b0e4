namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// Deepest table of contents level that a section jump stops at, by kind of section.
    /// </summary>
    public static class SectionTypes
    {
        /// <summary>
        /// Top-level entries only.
        /// </summary>
        public const int Heading = 0;

        /// <summary>
        /// Top-level entries and their sub-sections.
        /// </summary>
        public const int Header = 1;

        /// <summary>
        /// Entries down to the third level.
        /// </summary>
        public const int Caption = 2;
    }
}
