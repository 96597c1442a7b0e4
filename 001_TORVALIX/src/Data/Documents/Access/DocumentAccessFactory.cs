using System;
using System.IO;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Error;

namespace TORVALIX.Data.Documents.Access
{
    /// <summary>
    /// Opens a book file with the reader for its format.
    /// </summary>
    public static class DocumentAccessFactory
    {
        /// <summary>
        /// Opens an .xps file (read only) or an .epub file, chosen by extension. Any other
        /// extension is refused with a MirevexFormatException.
        /// </summary>
        public static IDocumentAccess CreateDocumentAccess(string filename, string isbn, DocumentSettings documentSettings)
        {
            string extension = Path.GetExtension(filename);

            if (string.Equals(extension, ".xps", StringComparison.OrdinalIgnoreCase))
            {
                return new XpsDocumentAccess(filename, isbn, FileAccess.Read, documentSettings);
            }

            if (string.Equals(extension, ".epub", StringComparison.OrdinalIgnoreCase))
            {
                return new EpubDocumentAccess(filename);
            }

            throw new MirevexFormatException("Unsupported book format: " + Path.GetFileName(filename));
        }
    }
}
