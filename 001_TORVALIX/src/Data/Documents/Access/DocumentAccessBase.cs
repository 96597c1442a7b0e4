using System;
using System.IO;
using System.Windows.Media.Imaging;
using TORVALIX.Data.Documents.Rendering;

namespace TORVALIX.Data.Documents.Access
{
    /// <summary>
    /// Common part of the book readers.
    /// </summary>
    public abstract class DocumentAccessBase : IDocumentAccess
    {
        /// <summary>
        /// True once Dispose has run.
        /// </summary>
        public bool IsDisposed { get; private set; }

        public abstract IRights Rights { get; }

        public abstract IPageRenderer CreatePageRenderer(PageViewType? preferredViewType);

        public abstract bool PartExists(string partPath);

        public abstract Stream GetStream(string partPath);

        /// <summary>
        /// Unencrypted books: the stored part copied into memory, so the result can seek.
        /// </summary>
        public virtual Stream GetDecryptedStream(string partPath, bool isCompressed)
        {
            var memoryStream = new MemoryStream();
            using (Stream stream = GetStream(partPath))
            {
                stream.CopyTo(memoryStream);
            }
            memoryStream.Position = 0;
            return memoryStream;
        }

        /// <summary>
        /// No stored thumbnails unless a format has them.
        /// </summary>
        public virtual BitmapSource GetThumbnail(int pageIndex)
        {
            return null;
        }

        /// <summary>
        /// The cover drawn by the book's default renderer.
        /// </summary>
        public virtual BitmapSource GetCover()
        {
            using (IPageRenderer renderer = CreatePageRenderer(null))
            {
                return renderer.GetCover();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }
}
