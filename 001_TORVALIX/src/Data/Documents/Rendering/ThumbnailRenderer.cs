using System.Windows.Media;
using System.Windows.Media.Imaging;
using TORVALIX.Data.Documents.Access;

namespace TORVALIX.Data.Documents.Rendering
{
    /// <summary>
    /// Gives the small page images shown while pages are still rendering, from the thumbnails
    /// stored in the book.
    /// </summary>
    public class ThumbnailRenderer
    {
        private readonly IDocumentAccess _documentAccess;

        public ThumbnailRenderer(IDocumentAccess documentAccess)
        {
            _documentAccess = documentAccess;
        }

        /// <summary>
        /// The stored thumbnail of a part's first page, scaled and frozen; null for the later
        /// pages of a part and for books without thumbnails.
        /// </summary>
        public BitmapSource RenderThumbnail(int partIndex, int pageWithinPart, double scale)
        {
            if (pageWithinPart != 0)
                return null;

            BitmapSource thumbnail = _documentAccess.GetThumbnail(partIndex);
            if (thumbnail == null || scale == 1.0)
                return thumbnail;

            var scaled = new TransformedBitmap(thumbnail, new ScaleTransform(scale, scale));
            scaled.Freeze();
            return scaled;
        }
    }
}
