using System.IO;
using TORVALIX.Data.Documents.Access;

namespace TORVALIX.DRM
{
    /// <summary>
    /// Where an encrypted XPS package keeps its encrypted parts, and the stream copy the decryptors
    /// share.
    /// </summary>
    internal abstract class DrmBase
    {
        /// <summary>
        /// The folder of the flow parts, below the document path; the same as in plain packages.
        /// </summary>
        protected const string FlowSubPath = XpsDocumentAccess.FlowSubPath;

        /// <summary>
        /// The part, below the document path, holding the gzipped, encrypted list of image URIs
        /// that an ImageBrush's Grid.Row indexes.
        /// </summary>
        protected const string UriMapSubPath = "Other/TORVALIX/ImageUris.xml.bin";

        /// <summary>
        /// The encrypted part of a fixed page: the page part's path with ".bin", as for images.
        /// </summary>
        protected static string CreateEncryptedPagePath(XpsDocumentAccess access, int pageIndex)
        {
            return access.PagePaths[pageIndex] + ".bin";
        }

        /// <summary>
        /// Copies <paramref name="src"/> from its position to its end (the source may have no
        /// length, as a GZipStream has none).
        /// </summary>
        protected static void CopyStream(Stream src, Stream dest)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
            {
                dest.Write(buffer, 0, read);
            }
        }
    }
}
