/*
 * Represents one search hit as a book location, pairing the matched text range with an excerpt and
 * an optional page index. Its part index and text position both come from the range's start, so
 * navigating to an entry lands at the beginning of the match.
 */
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Windows.Views.Reading.SideBar
{
    public class SearchEntry : BookLocation
    {
        public SearchEntry(TextRange range, string excerpt, int? pageIndex)
        {
            Range = range;
            Excerpt = excerpt;
            PageIndex = pageIndex;
        }

        public TextRange Range { get; private set; }
        public string Excerpt { get; private set; }

        public override int PartIndex
        {
            get { return Range.Start.PartIndex; }
        }

        public override TextPosition GetTextPosition(IDocumentStructure documentStructure)
        {
            return Range.Start;
        }

        public override string ToString()
        {
            return Range + " : " + Excerpt;
        }
    }
}
