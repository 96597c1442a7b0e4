/*
 * Holds one replaceable IDocumentStructure reference that callers can read and reassign.
 */
namespace TORVALIX.Data.Documents.Structure
{
    public sealed class DocumentStructureProvider
    {
        public IDocumentStructure DocumentStructure { get; set; }
    }
}
