using System;
using System.IO;
using System.Windows.Media.Imaging;
using TORVALIX.Data.Documents.Rendering;

namespace TORVALIX.Data.Documents.Access
{
    /// <summary>
    /// Reads the parts of an open book file.
    /// </summary>
    public interface IDocumentAccess : IDisposable
    {
        /// <summary>
        /// True once the book file is closed.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// What the reader may do with the text, or null when the book sets no limits.
        /// </summary>
        IRights Rights { get; }

        /// <summary>
        /// Creates the renderer for the given view type, or for the book's default one.
        /// </summary>
        IPageRenderer CreatePageRenderer(PageViewType? preferredViewType);

        /// <summary>
        /// True when the book holds the part.
        /// </summary>
        bool PartExists(string partPath);

        /// <summary>
        /// The part's stored bytes.
        /// </summary>
        Stream GetStream(string partPath);

        /// <summary>
        /// The part's plain content in a seekable stream.
        /// </summary>
        Stream GetDecryptedStream(string partPath, bool isCompressed);

        /// <summary>
        /// The stored thumbnail of a page, or null.
        /// </summary>
        BitmapSource GetThumbnail(int pageIndex);

        /// <summary>
        /// The book's cover image.
        /// </summary>
        BitmapSource GetCover();
    }
}
