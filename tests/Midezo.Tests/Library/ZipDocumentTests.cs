using System;
using System.IO;
using System.IO.Packaging;
using System.Text;
using TORVALIX.Data.Documents;
using Xunit;

namespace Midezo.Tests.Library
{
    /// <summary>
    /// LibraryCache reads a book's metadata through ZipDocument with a Windows-style part path.
    /// </summary>
    public class ZipDocumentTests
    {
        private static string MakePackage()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xps");
            using (var package = Package.Open(path, FileMode.Create))
            {
                var part = package.CreatePart(new Uri("/Documents/1/Other/TORVALIX/Metadata.xml", UriKind.Relative), "text/xml");
                var bytes = Encoding.UTF8.GetBytes("<Metadata><Title>Sample</Title></Metadata>");
                using (var stream = part.GetStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            return path;
        }

        [Fact]
        public void ReadsMetadataPartByBackslashPathAndThrowsForMissingPart()
        {
            var path = MakePackage();
            try
            {
                using (var package = Package.Open(path, FileMode.Open, FileAccess.Read))
                {
                    var zip = new ZipDocument(new Uri(path), package);
                    var doc = zip.GetXDocumentPart(@"Documents\1\Other\TORVALIX\Metadata.xml", MissingXPSFilePartAction.AlwaysThrow);
                    Assert.Equal("Sample", doc.Root.Element("Title").Value);

                    Assert.Throws<FileNotFoundException>(() => zip.GetXDocumentPart(@"Documents\1\Other\TORVALIX\Missing.xml", MissingXPSFilePartAction.AlwaysThrow));
                    Assert.Null(zip.GetXDocumentPart(@"Documents\1\Other\TORVALIX\Missing.xml", MissingXPSFilePartAction.ReturnNull));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
