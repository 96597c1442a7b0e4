/*
 * Describes one block of a part: its index, its bounding rectangle, three flags, and the ordered
 * list of its words. The Words list starts empty and is filled by callers; the list reference
 * itself cannot be replaced.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TORVALIX.Data.Documents.Structure
{
    public sealed class BlockInfo
    {

        public int BlockIndex { get; private set; }
        public Rect BlockRect { get; set; }
        public bool IsNoAudio { get; set; }
        public bool IsFolio { get; set; }
        public bool IsSurround { get; set; }

        public List<WordInfo> Words { get; private set; }

        #region Constructors

        public BlockInfo(int blockIndex)
        {
            BlockIndex = blockIndex;
            Words = new List<WordInfo>();
        }

        #endregion

        /// <summary>
        /// Example: block 3 holding the words "a" and "b" prints as BlockInfo[3]: a b.
        /// </summary>
        public override string ToString()
        {
            return string.Format("BlockInfo[{0}]: {1}",  BlockIndex, string.Join(" ", Words.Select(w => w.Word).ToArray()));
        }
    }
}
