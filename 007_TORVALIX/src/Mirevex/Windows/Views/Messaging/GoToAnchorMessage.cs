/*
 * Navigation request naming an anchor id within a part index. Both values are fixed by the
 * constructor and are not validated.
 */
namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class GoToAnchorMessage
    {
        public GoToAnchorMessage(int partIndex, string anchorId)
        {
            PartIndex = partIndex;
            AnchorId = anchorId;
        }
        public int PartIndex { get; private set; }
        public string AnchorId { get; private set; }
    }
}
