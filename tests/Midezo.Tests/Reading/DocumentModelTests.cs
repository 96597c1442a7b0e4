using TORVALIX.Data.Documents.Structure;
using Xunit;

namespace Midezo.Tests.Reading
{
    /// <summary>
    /// Pure parts of the document model: text positions and ranges.
    /// </summary>
    public class DocumentModelTests
    {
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
