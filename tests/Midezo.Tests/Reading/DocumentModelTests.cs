using System.Windows;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;
using Xunit;

namespace Midezo.Tests.Reading
{
    /// <summary>
    /// Pure parts of the document model: text positions, ranges and caret moves.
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

        /// <summary>One part holding one block with the words "cat sat".</summary>
        private class OneBlockBook : IDocumentStructure
        {
            public BookLocationCollection<TableOfContentsEntry> TableOfContents { get { return null; } }
            public int PartCount { get { return 1; } }
            public bool DoesPaginationChange { get { return false; } }
            public IAudioExtensions AudioExtensions { get { return null; } }
            public IReadLogicExtensions ReadLogicExtensions { get { return null; } }
            public int GetPartPageCount(int partIndex) { return 1; }
            public void InvalidatePagination(int partIndex) { }
            public int PaginatePart(int partIndex, Size preferredPageSize, double outputScale, FlowRenderingSettings settings) { return 1; }
            public TextPosition GetAnchorPosition(int partIndex, string anchorId) { return TextPosition.Invalid; }

            public PartInfo GetPartInfo(int partIndex)
            {
                if (partIndex != 0)
                    return null;
                var block = new BlockInfo(0);
                block.Words.Add(new WordInfo("cat", new Rect(0, 0, 30, 10), false));
                block.Words.Add(new WordInfo("sat", new Rect(40, 0, 30, 10), false));
                var info = new PartInfo(0);
                info.Blocks.Add(block);
                return info;
            }
        }

        [Fact]
        public void CaretAtTheStartOfTheBookDoesNotMoveBack()
        {
            var start = new TextPosition(0, 0, 0, 0);
            var navigator = new DocumentNavigator(new OneBlockBook(), start);

            Assert.False(navigator.MoveToPreviousCharacter());
            Assert.Equal(start, navigator.CurrentPosition);

            // From the second word, one step back lands after the last letter of the first.
            navigator = new DocumentNavigator(new OneBlockBook(), new TextPosition(0, 0, 1, 0));
            Assert.True(navigator.MoveToPreviousCharacter());
            Assert.Equal(new TextPosition(0, 0, 0, 3), navigator.CurrentPosition);
        }
    }
}
