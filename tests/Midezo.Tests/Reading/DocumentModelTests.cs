using System.Windows;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Structure;
using Xunit;

namespace Midezo.Tests.Reading
{
    /// <summary>
    /// Pure parts of the document model: part paths, read-along timings, text positions and ranges.
    /// </summary>
    public class DocumentModelTests
    {
        [Fact]
        public void PartPathsFromPathCombineResolveToPackageComponents()
        {
            Assert.Equal(new[] { "OEBPS", "Images", "a b.png" },
                PathHelper.NormalizeRelativePathComponents(@"OEBPS\Text\..\Images/./a b.png"));
            // A ".." above the package root is dropped rather than escaping it.
            Assert.Equal(new[] { "style.css" }, PathHelper.NormalizeRelativePathComponents("/../style.css"));
            Assert.Equal("image/jpeg", MimeTypeHelper.GetMimeTypeFromFilename("Cover.JPG"));
            Assert.Null(MimeTypeHelper.GetMimeTypeFromFilename("notes.bin"));
        }

        [Fact]
        public void AudioTimingsAreFoundByWordIdAndFirstWordOfPage()
        {
            var sync = new AudioPageSync { PageIndex = 3 };
            sync.WordSync.Add(new AudioWordSync { PageIndex = 3, WordID = "3,1,7", BlockId = 1, BegTime = 100, EndTime = 200 });
            sync.WordSync.Add(new AudioWordSync { PageIndex = 3, WordID = "3,2,0", BlockId = 2, BegTime = 200, EndTime = 300 });

            AudioWordSync first = sync.GetFirstWordOnPageSync(3);
            Assert.Equal(1, first.BlockId);
            Assert.Equal(7, first.GetWordIndex());
            Assert.Equal(300, sync.GetWordSyncByID("3,2,0").EndTime);
            Assert.Null(sync.GetWordSyncByID("3,2,1"));
            Assert.Null(sync.GetFirstWordOnPageSync(4));
        }

        [Fact]
        public void TextRangesOrderTheirEndsAndContainHalfOpen()
        {
            var a = new TextPosition(0, 1, 0);
            var b = new TextPosition(0, 3, 2);
            var range = new TextRange(b, a);

            Assert.Equal(a, range.Start);
            Assert.True(range.Contains(new TextPosition(0, 2, 5)));
            Assert.False(range.Contains(b));
            Assert.True(new TextPosition(1, 0, 0) > b);

            // Touching ranges intersect in the degenerate range at their common end.
            var touching = new TextRange(b, new TextPosition(1, 0, 0));
            Assert.True(range.Intersects(touching));
            Assert.True(TextRange.Intersection(range, touching).IsDegenerate);
            Assert.Equal(b, range.ClosestPosition(new TextPosition(2, 0, 0)));
        }
    }
}
