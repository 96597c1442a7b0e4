using TORVALIX.Data.Documents.Settings;

namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// One entry of a book's table of contents: a titled location at a nesting level.
    /// </summary>
    public class TableOfContentsEntry : BookLocation
    {
        private readonly int _partIndex;

        public TableOfContentsEntry(int level, string title, int partIndex, string anchorId)
        {
            Level = level;
            Title = title;
            _partIndex = partIndex;
            AnchorId = anchorId;
        }

        /// <summary>
        /// Nesting level, 0 for top-level entries.
        /// </summary>
        public int Level { get; private set; }

        /// <summary>
        /// Text shown for the entry.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Anchor inside the part, or null for the start of the part.
        /// </summary>
        public string AnchorId { get; private set; }

        /// <summary>
        /// Part the entry points into, -1 when its file is not part of the book.
        /// </summary>
        public override int PartIndex
        {
            get { return _partIndex; }
        }

        /// <summary>
        /// The anchor's position, or the start of the part when the anchor does not resolve.
        /// </summary>
        public override TextPosition GetTextPosition(IDocumentStructure documentStructure)
        {
            if (_partIndex < 0)
                return TextPosition.Invalid;

            if (AnchorId != null)
            {
                TextPosition position = documentStructure.GetAnchorPosition(_partIndex, AnchorId);
                if (position.IsValid)
                    return position;
            }

            return new TextPosition(_partIndex, 0, 0, 0);
        }
    }
}
