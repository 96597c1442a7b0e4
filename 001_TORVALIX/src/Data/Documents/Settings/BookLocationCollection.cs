/*
 * A BookLocation collection that can recompute the page index of each stored location after part
 * of a document changes. Its base type relays property changes of the locations.
 */
using System.Collections.Generic;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Data.Documents.Settings
{
    public class BookLocationCollection<T> : ObservableNotifiableCollection<T> where T : BookLocation
    {
        public BookLocationCollection()
            : base()
        { }
        
        public BookLocationCollection(IEnumerable<T> collection)
            : base(collection)
        { }

        /// <summary>
        /// Locations in parts before modifiedPartIndex are left untouched.
        /// </summary>
        public void UpdatePageNumbers(IDocumentStructure documentStructure, int modifiedPartIndex)
        {
            int partCountWithPageNumbers = 0;
            // This counts the leading run of paginated parts and stops at the first part that is
            // not paginated. For example, if parts 0 and 1 are paginated, part 2 is not and part 3
            // is, the count is 2.
            while ((partCountWithPageNumbers < documentStructure.PartCount) &&
                   (DocumentStructureHelper.IsPartPaginated(documentStructure, partCountWithPageNumbers)))
            {
                partCountWithPageNumbers++;
            }

            foreach (BookLocation location in this)
            {
                // update parts in the current part and up until the first part with no page number that is longer than one page
                if (location.PartIndex >= modifiedPartIndex)
                {
                    // Using the example above with modifiedPartIndex 1, a location in part 1 gets
                    // a fresh page index from its text position. Locations in parts 2 and 3 get
                    // null, even though part 3 is paginated.
                    if (location.PartIndex < partCountWithPageNumbers)
                    {
                        TextPosition position = location.GetTextPosition(documentStructure);
                        location.PageIndex = DocumentStructureHelper.GetPageIndex(documentStructure, position);
                    }
                    else
                    {
                        location.PageIndex = null;
                    }
                }
            }
        }
    }
}
