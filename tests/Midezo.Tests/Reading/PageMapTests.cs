using System.Linq;
using System.Windows;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;
using Xunit;

namespace Midezo.Tests.Reading
{
    /// <summary>
    /// Page-number maps and folios over a small two-part book (3 and 2 pages) held by the
    /// structure cache that the part cache publishes.
    /// </summary>
    public class PageMapTests
    {
        private class TwoPartBook : IDocumentStructure
        {
            private readonly int[] _pageCounts = { 3, 2 };
            public BookLocationCollection<TableOfContentsEntry> TableOfContents { get { return null; } }
            public int PartCount { get { return _pageCounts.Length; } }
            public bool DoesPaginationChange { get { return false; } }
            public IAudioExtensions AudioExtensions { get { return null; } }
            public IReadLogicExtensions ReadLogicExtensions { get { return null; } }
            public int GetPartPageCount(int partIndex) { return _pageCounts[partIndex]; }
            public void InvalidatePagination(int partIndex) { }
            public int PaginatePart(int partIndex, Size preferredPageSize, double outputScale, FlowRenderingSettings settings) { return _pageCounts[partIndex]; }
            public TextPosition GetAnchorPosition(int partIndex, string anchorId) { return TextPosition.Invalid; }

            public PartInfo GetPartInfo(int partIndex)
            {
                var info = new PartInfo(partIndex);
                for (int page = 0; page < _pageCounts[partIndex]; page++)
                {
                    info.PageInfos[page] = new PageInfo(page, new TextRange(
                        new TextPosition(partIndex, 2 * page, 0), new TextPosition(partIndex, 2 * page + 2, 0)));
                }
                return info;
            }
        }

        /// <summary>Front matter in roman numerals, then the body from 1.</summary>
        private class FolioBook : TwoPartBook, IPageLabeler
        {
            public string GetPageLabel(int pageIndex)
            {
                return new[] { "i", "ii", "iii", "1", "2" }[pageIndex];
            }
        }

        [Fact]
        public void GlobalPageIndexesMapToPartPagesAndBack()
        {
            var cache = new DocumentStructureCache(new TwoPartBook());

            Assert.Equal(5, cache.GetTotalPageCount());
            Assert.Equal(new PageReference(1, 0), cache.GetPageReference(3));
            Assert.Equal(4, cache.GetPageIndex(new PageReference(1, 1)));
            Assert.False(cache.GetPageReference(5).IsValid);
            Assert.False(cache.GetPageReference(-1).IsValid);
            // A position finds the page whose text range holds it.
            Assert.Equal(new PageReference(0, 2), cache.GetPageReference(new TextPosition(0, 5, 1)));
        }

        [Fact]
        public void FoliosComeFromTheBookOrFallBackToOneBasedNumbers()
        {
            Assert.Equal("1", new DocumentStructureCache(new FolioBook()).GetPageLabel(3));
            Assert.Equal("4", new DocumentStructureCache(new TwoPartBook()).GetPageLabel(3));
        }
    }
}
