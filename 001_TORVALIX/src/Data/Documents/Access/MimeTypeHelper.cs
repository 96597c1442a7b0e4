using System.Collections.Generic;
using System.IO;

namespace TORVALIX.Data.Documents.Access
{
    /// <summary>
    /// MIME types of the files found in books.
    /// </summary>
    public static class MimeTypeHelper
    {
        private static readonly Dictionary<string, string> _mimeTypes = new Dictionary<string, string>
        {
            { ".html", "text/html" },
            { ".htm", "text/html" },
            { ".xhtml", "application/xhtml+xml" },
            { ".xml", "text/xml" },
            { ".css", "text/css" },
            { ".js", "application/javascript" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".png", "image/png" },
            { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" },
            { ".ttf", "application/x-font-ttf" },
            { ".otf", "application/vnd.ms-opentype" },
            { ".mp3", "audio/mpeg" },
            { ".mp4", "video/mp4" },
        };

        /// <summary>
        /// The MIME type for the file's extension (any case), or null for an unknown one.
        /// </summary>
        public static string GetMimeTypeFromFilename(string filename)
        {
            string mimeType;
            _mimeTypes.TryGetValue(Path.GetExtension(filename).ToLowerInvariant(), out mimeType);
            return mimeType;
        }
    }
}
