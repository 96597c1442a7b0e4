using System.Windows;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Settings;

namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// The parts, pages, anchors and table of contents of an open book.
    /// </summary>
    public interface IDocumentStructure
    {
        /// <summary>
        /// The book's table of contents.
        /// </summary>
        BookLocationCollection<TableOfContentsEntry> TableOfContents { get; }

        /// <summary>
        /// Number of parts (flow files or fixed pages) in the book.
        /// </summary>
        int PartCount { get; }

        /// <summary>
        /// True when the page count of a part depends on page size and rendering settings.
        /// </summary>
        bool DoesPaginationChange { get; }

        /// <summary>
        /// Read-along audio of the book, or null.
        /// </summary>
        IAudioExtensions AudioExtensions { get; }

        /// <summary>
        /// Guided zoom data of the book, or null.
        /// </summary>
        IReadLogicExtensions ReadLogicExtensions { get; }

        /// <summary>
        /// Number of pages of a paginated part.
        /// </summary>
        int GetPartPageCount(int partIndex);

        /// <summary>
        /// Layout of a part, or null while it is not paginated.
        /// </summary>
        PartInfo GetPartInfo(int partIndex);

        /// <summary>
        /// Drops the pagination of a part.
        /// </summary>
        void InvalidatePagination(int partIndex);

        /// <summary>
        /// Lays out a part for the given page size and settings and returns its page count.
        /// </summary>
        int PaginatePart(int partIndex, Size preferredPageSize, double outputScale, FlowRenderingSettings flowRenderingSettings);

        /// <summary>
        /// Position of a named anchor inside a part.
        /// </summary>
        TextPosition GetAnchorPosition(int partIndex, string anchorId);
    }
}
