/*
 * Sealed, immutable wrapper around an IDocumentStructure. The reference is stored as given, with
 * no null check or copy.
 */
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public sealed class DocumentStructureReadyMessage
    {
        public IDocumentStructure DocumentStructure { get; private set; }

        public DocumentStructureReadyMessage(IDocumentStructure documentStructure)
        {
            DocumentStructure = documentStructure;
        }
    }
}
