using System;
using System.IO;
using System.IO.Packaging;
using System.Xml.Linq;

namespace TORVALIX.Data.Documents
{
    /// <summary>
    /// Reads parts of an opened book package (XPS or EPUB zip) by their path. The package stays
    /// the caller's: Close does not close it.
    /// </summary>
    public class ZipDocument
    {
        private Package _package;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZipDocument"/> class.
        /// </summary>
        /// <param name="uri">Address of the package file.</param>
        /// <param name="package">The opened package.</param>
        public ZipDocument(Uri uri, Package package)
        {
            Uri = uri;
            _package = package;
        }

        /// <summary>
        /// Gets the address of the package file.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// Reads an XML part. The path may use '\' or '/' and may leave out the leading '/'.
        /// </summary>
        public XDocument GetXDocumentPart(string path, MissingXPSFilePartAction action)
        {
            if (_package == null)
            {
                throw new ObjectDisposedException("ZipDocument");
            }

            var partUri = PackUriHelper.CreatePartUri(new Uri("/" + path.Replace('\\', '/').TrimStart('/'), UriKind.Relative));
            if (!_package.PartExists(partUri))
            {
                if (action == MissingXPSFilePartAction.AlwaysThrow)
                {
                    throw new FileNotFoundException("Part not found in " + Uri, partUri.ToString());
                }
                return null;
            }

            using (var stream = _package.GetPart(partUri).GetStream(FileMode.Open, FileAccess.Read))
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// Ends reading; the package itself is left open.
        /// </summary>
        public void Close()
        {
            _package = null;
        }
    }
}
