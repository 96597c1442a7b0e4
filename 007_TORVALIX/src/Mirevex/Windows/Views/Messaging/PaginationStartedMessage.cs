/*
 * Sealed, immutable carrier of one part index, set only in the constructor.
 */
namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public sealed class PaginationStartedMessage
    {
        public int PartIndex { get; private set; }

        public PaginationStartedMessage(int partIndex)
        {
            PartIndex = partIndex;
        }
    }
}
