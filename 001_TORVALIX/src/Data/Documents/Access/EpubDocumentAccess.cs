using System.IO;
using Ionic.Zip;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Rendering.Epub;

namespace TORVALIX.Data.Documents.Access
{
    /// <summary>
    /// Reads the parts of a plain (unencrypted) .epub file.
    /// </summary>
    public class EpubDocumentAccess : DocumentAccessBase
    {
        private ZipFile _zipFile;

        /// <summary>
        /// Opens the .epub file for reading; throws when it is not a zip archive.
        /// </summary>
        public EpubDocumentAccess(string filePath)
        {
            _zipFile = ZipFile.Read(filePath);
        }

        /// <summary>
        /// A plain EPUB carries no rights part and sets no limits: everything is allowed.
        /// </summary>
        public override IRights Rights
        {
            get { return FullRights.Instance; }
        }

        /// <summary>
        /// EPUB has only the flow rendition.
        /// </summary>
        public override IPageRenderer CreatePageRenderer(PageViewType? preferredViewType)
        {
            return new EpubPageRenderer(this);
        }

        public override bool PartExists(string partPath)
        {
            lock (_zipFile)
            {
                return _zipFile[EntryName(partPath)] != null;
            }
        }

        /// <summary>
        /// The part's content in memory; throws FileNotFoundException for a missing part.
        /// </summary>
        public override Stream GetStream(string partPath)
        {
            lock (_zipFile)
            {
                ZipEntry entry = _zipFile[EntryName(partPath)];
                if (entry == null)
                {
                    throw new FileNotFoundException(partPath);
                }

                var stream = new MemoryStream();
                entry.Extract(stream);
                stream.Position = 0;
                return stream;
            }
        }

        /// <summary>
        /// GetStream already gives a seekable copy.
        /// </summary>
        public override Stream GetDecryptedStream(string partPath, bool isCompressed)
        {
            return GetStream(partPath);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _zipFile != null)
            {
                lock (_zipFile)
                {
                    _zipFile.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rights that allow everything: copy, export and print of the whole book, and speech.
        /// </summary>
        private class FullRights : IRights
        {
            public static readonly FullRights Instance = new FullRights();

            public bool CopyAndPaste { get { return true; } }
            public int AllowedPercentage { get { return 100; } }
            public bool PrintPages { get { return true; } }
            public int AllowedPercentagePrint { get { return 100; } }
            public int BookTotalWords { get { return 0; } }
            public bool IsTextToSpeechEnabled { get { return true; } }
        }

        /// <summary>
        /// Paths arrive with '\' and ".." from Path.Combine; zip entries use '/'.
        /// </summary>
        private static string EntryName(string partPath)
        {
            return string.Join("/", PathHelper.NormalizeRelativePathComponents(partPath));
        }
    }
}
