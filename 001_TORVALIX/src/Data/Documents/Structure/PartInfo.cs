/*
 * Describes one document part: its blocks, media, hyperlinks, anchors and a page map keyed by page
 * number within the part. A new part already holds page 0 with an invalid range, so PageCount
 * starts at 1.
 */
using System.Collections.Generic;

namespace TORVALIX.Data.Documents.Structure
{
    public class PartInfo
    {
        public PartInfo(int partIndex)
        {
            PartIndex = partIndex;

            Blocks = new List<BlockInfo>();
            PageInfos = new Dictionary<int, PageInfo>();
            PageInfos[0] = new PageInfo(0, TextRange.Invalid);
            Media = new List<MediaInfo>();
            Hyperlinks = new List<HyperlinkInfo>();
            Anchors = new List<AnchorInfo>();
        }

        public int PartIndex { get; private set; }

        public List<BlockInfo> Blocks { get; private set; }
        public Dictionary<int, PageInfo> PageInfos { get; private set; }
        /// <summary>
        /// This counts map entries, not the highest page key.
        /// </summary>
        public int PageCount { get { return PageInfos.Count; } }

        public List<MediaInfo> Media { get; private set; }
        public List<HyperlinkInfo> Hyperlinks { get; private set; }
        public List<AnchorInfo> Anchors { get; private set; }

        public PageInfo GetPageInfo(int pageWithinPart)
        {
            PageInfo pageInfo = null;
            // A page number not in the map gives null instead of throwing.
            PageInfos.TryGetValue(pageWithinPart, out pageInfo);

            return pageInfo;
        }
    }
}
