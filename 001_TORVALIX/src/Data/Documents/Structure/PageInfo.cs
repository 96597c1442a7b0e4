/*
 * Describes one page of a part: its index within the part, the TextRange it covers, and a text
 * rectangle. TextRect stays Rect.Empty until a caller assigns it.
 */
using System.Windows;

namespace TORVALIX.Data.Documents.Structure
{
    public sealed class PageInfo
    {
        public int PageWithinPart { get; private set; }
        public TextRange TextRange { get; set; }
        public Rect TextRect { get; set; }

        #region Constructors

        public PageInfo(int pageWithinPart, TextRange textRange)
        {
            PageWithinPart = pageWithinPart;
            TextRange = textRange;

            TextRect = Rect.Empty;
        }

        #endregion
    }
}
