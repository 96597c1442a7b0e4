/*
 * Sealed, immutable pairing of a document structure with a part index. Both are set only in the
 * constructor and are stored as given.
 */
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public sealed class PartPaginatedMessage
    {
        public PartPaginatedMessage(IDocumentStructure documentStructure, int partIndex)
        {
            DocumentStructure = documentStructure;
            PartIndex = partIndex;
        }

        public IDocumentStructure DocumentStructure { get; private set; }
        public int PartIndex { get; private set; }
    }
}
