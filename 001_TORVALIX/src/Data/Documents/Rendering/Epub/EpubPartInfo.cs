/*
 * Adds EPUB data to a part: a page scroll step, a blank-last-page flag and an optional image
 * source that marks a single-image part.
 */
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Data.Documents.Rendering.Epub
{
    public sealed class EpubPartInfo : PartInfo
    {
        public double PageScrollIncrement { get; set; }
        public bool IsLastPageBlank { get; set; }
        public string ImageSource { get; set; }
        public bool IsSingleImage { get { return !string.IsNullOrEmpty(ImageSource); } }

        public EpubPartInfo(int partIndex) : base(partIndex) { }
    }
}
