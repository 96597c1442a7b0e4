// Stand-in: the file host of book and cover downloads. Books are built from the catalogue entry on
// each request, in the format the address asks for: a one-page XPS (with the program's Metadata.xml
// part, declaring SOLMELIA DRM when asked, and the flow files of one section and one page) or a
// one-chapter EPUB. Covers are a 1x1 JPEG at the cover service's path.
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;

namespace StandIns.Servers
{
    /// <summary>
    /// Serves files/books/{isbn}.xps|.epub[?drm=1] and cc2images/Image.aspx?IdentifierValue={isbn}.
    /// </summary>
    public class FileHostService : IStandInService
    {
        private const string BooksPath = "/files/books/";
        private const string CoverPath = "/cc2images/Image.aspx";
        private static readonly byte[] Cover = Convert.FromBase64String(
            "/9j/2wBDAAEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQH/wAALCAABAAEBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AP//Z");

        /// <summary>
        /// The address of a book file, as XPS or as EPUB.
        /// </summary>
        public static string BookUrl(StandInData data, StandInBook book, bool xps, bool drm)
        {
            return data.BaseUrl + BooksPath.TrimStart('/') + book.Isbn + (xps ? ".xps" : ".epub") + (drm ? "?drm=1" : "");
        }

        /// <summary>
        /// The address of a book's cover.
        /// </summary>
        public static string CoverUrl(StandInData data, string isbn)
        {
            return data.BaseUrl + CoverPath.TrimStart('/') + "?IdentifierValue=" + isbn;
        }

        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod != "GET" || !(path.StartsWith(BooksPath) || path == CoverPath))
            {
                return false;
            }
            string isbn = path == CoverPath ? context.Request.QueryString["IdentifierValue"] : Path.GetFileNameWithoutExtension(path);
            var book = data.FindBook(isbn);
            string extension = Path.GetExtension(path);
            if (book == null || (path != CoverPath && extension != ".xps" && extension != ".epub"))
            {
                StandInServer.Reply(context, 404, "text/plain", "No such file");
            }
            else if (path == CoverPath)
            {
                StandInServer.Reply(context, 200, "image/jpeg", Cover);
            }
            else if (extension == ".xps")
            {
                StandInServer.Reply(context, 200, "application/vnd.ms-xpsdocument", Xps(book, context.Request.QueryString["drm"] == "1"));
            }
            else
            {
                StandInServer.Reply(context, 200, "application/epub+zip", Epub(book));
            }
            return true;
        }

        /// <summary>
        /// A zip of stored (uncompressed) entries, version 2.0, as EPUB readers and the program's
        /// EPUB sniffing expect of the leading mimetype entry.
        /// </summary>
        private static byte[] Zip(params string[] namesAndTexts)
        {
            var stream = new MemoryStream();
            var central = new MemoryStream();
            var writer = new BinaryWriter(stream);
            var directory = new BinaryWriter(central);
            for (int i = 0; i < namesAndTexts.Length; i += 2)
            {
                byte[] name = Encoding.ASCII.GetBytes(namesAndTexts[i]);
                byte[] body = new UTF8Encoding(false).GetBytes(namesAndTexts[i + 1]);
                uint crc = Crc32(body), offset = (uint)stream.Position;
                writer.Write(0x04034b50u);
                writer.Write((ushort)20); writer.Write((ushort)0); writer.Write((ushort)0); writer.Write(0u);
                writer.Write(crc); writer.Write(body.Length); writer.Write(body.Length);
                writer.Write((ushort)name.Length); writer.Write((ushort)0); writer.Write(name); writer.Write(body);
                directory.Write(0x02014b50u); directory.Write((ushort)20);
                directory.Write((ushort)20); directory.Write((ushort)0); directory.Write((ushort)0); directory.Write(0u);
                directory.Write(crc); directory.Write(body.Length); directory.Write(body.Length);
                directory.Write((ushort)name.Length); directory.Write((ushort)0); directory.Write((ushort)0);
                directory.Write((ushort)0); directory.Write((ushort)0); directory.Write(0u); directory.Write(offset); directory.Write(name);
            }
            uint directoryOffset = (uint)stream.Position;
            writer.Write(central.ToArray());
            ushort count = (ushort)(namesAndTexts.Length / 2);
            writer.Write(0x06054b50u); writer.Write((ushort)0); writer.Write((ushort)0); writer.Write(count); writer.Write(count);
            writer.Write((uint)central.Length); writer.Write(directoryOffset); writer.Write((ushort)0);
            return stream.ToArray();
        }

        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        private static byte[] Xps(StandInBook book, bool drm)
        {
            string title = SecurityElement.Escape(book.Title), author = SecurityElement.Escape(book.Author);
            const string fixedRep = "http://schemas.microsoft.com/xps/2005/06/fixedrepresentation";
            return Zip(
                "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                    + "<Default Extension=\"fdseq\" ContentType=\"application/vnd.ms-package.xps-fixeddocumentsequence+xml\"/>"
                    + "<Default Extension=\"fdoc\" ContentType=\"application/vnd.ms-package.xps-fixeddocument+xml\"/>"
                    + "<Default Extension=\"fpage\" ContentType=\"application/vnd.ms-package.xps-fixedpage+xml\"/>"
                    + "<Default Extension=\"xml\" ContentType=\"text/xml\"/></Types>",
                "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + "<Relationship Id=\"R0\" Type=\"" + fixedRep + "\" Target=\"/FixedDocumentSequence.fdseq\"/></Relationships>",
                "FixedDocumentSequence.fdseq", "<FixedDocumentSequence xmlns=\"http://schemas.microsoft.com/xps/2005/06\"><DocumentReference Source=\"/Documents/1/FixedDocument.fdoc\"/></FixedDocumentSequence>",
                "Documents/1/FixedDocument.fdoc", "<FixedDocument xmlns=\"http://schemas.microsoft.com/xps/2005/06\"><PageContent Source=\"/Documents/1/Pages/1.fpage\"/></FixedDocument>",
                "Documents/1/Pages/1.fpage", "<FixedPage xmlns=\"http://schemas.microsoft.com/xps/2005/06\" Width=\"816\" Height=\"1056\" xml:lang=\"en-US\">"
                    + "<Path Data=\"M 96,96 L 720,96 L 720,960 L 96,960 Z\" Fill=\"#FFEEEEEE\"/></FixedPage>",
                "Documents/1/Other/TORVALIX/Metadata.xml", "<Metadata PackagerVersion=\"1.0\"><Title Main=\"" + title + "\"/>"
                    + "<Contributor Author=\"" + author + "\"/><Identifier ISBN=\"" + book.Isbn + "\"/>"
                    + "<Publisher Name=\"" + SecurityElement.Escape(book.Publisher) + "\"/><Description Text=\"" + title + " by " + author + "\"/>"
                    + (drm ? "<Feature Name=\"SOLMELIA\" Version=\"1.1\" Required=\"true\"/>" : "") + "</Metadata>",
                "Documents/1/Other/TORVALIX/Flow/Sections.xml", "<BookContents><PageLocations><PageRange Start=\"0\" End=\"0\" Source=\"Pages.xml\"/></PageLocations>"
                    + "<Sections><Section PageIndex=\"0\" Name=\"" + title + "\" Level=\"1\"/></Sections></BookContents>",
                "Documents/1/Other/TORVALIX/Flow/Pages.xml", "<Pages><Page PageIndex=\"0\"/></Pages>");
        }

        private static byte[] Epub(StandInBook book)
        {
            string title = SecurityElement.Escape(book.Title), author = SecurityElement.Escape(book.Author);
            return Zip(
                "mimetype", "application/epub+zip",
                "META-INF/container.xml", "<container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles>"
                    + "<rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>",
                "OEBPS/content.opf", "<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\" unique-identifier=\"id\">"
                    + "<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:title>" + title + "</dc:title><dc:creator>" + author + "</dc:creator>"
                    + "<dc:identifier id=\"id\">urn:isbn:" + book.Isbn + "</dc:identifier><dc:language>en</dc:language></metadata>"
                    + "<manifest><item id=\"c1\" href=\"chapter1.xhtml\" media-type=\"application/xhtml+xml\"/></manifest>"
                    + "<spine><itemref idref=\"c1\"/></spine></package>",
                "OEBPS/chapter1.xhtml", "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>" + title + "</title></head>"
                    + "<body><h1>" + title + "</h1><p>" + author + "</p></body></html>");
        }
    }
}
