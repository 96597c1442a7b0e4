/*
 * Sealed, immutable message carrying a single part index, which the constructor sets without range
 * checks.
 */
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public sealed class PaginationInvalidatedMessage
    {
        public int PartIndex { get; private set; }

        public PaginationInvalidatedMessage(int partIndex)
        {
            PartIndex = partIndex;
        }
    }
}
