using System.Windows;

namespace TORVALIX.Data.Documents.Rendering
{
    /// <summary>
    /// The outline of a block's timed words.
    /// </summary>
    public class BlockBoundingRect
    {
        public BlockBoundingRect(Rect blockRect, int blockId)
        {
            BlockRect = blockRect;
            BlockID = blockId;
        }

        public Rect BlockRect { get; private set; }
        public int BlockID { get; private set; }
    }
}
