/*
 * Base for saved positions in a book. Subclasses supply the part index and the text position. The
 * nullable page index is stored here and announced when it changes.
 */
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Data.Documents.Settings
{
    public abstract class BookLocation : BindableObject
    {
        private int? _pageIndex;

        //used by all implementations
        public abstract int PartIndex { get; }

        public abstract TextPosition GetTextPosition(IDocumentStructure documentStructure);
        public int? PageIndex
        {
            get { return _pageIndex; } set
            {
                if (_pageIndex != value)
                {
                    _pageIndex = value;
                    RaisePropertyChanged(() => PageIndex);
                }
            }
        }
    }
}
