/*
 * A hot spot that is either an external link or an internal jump. The external constructor stores
 * the URL and sets PartIndex to -1. The internal constructor stores a part index and an anchor id
 * and leaves ExternalUrl null.
 */
using System.Collections.Generic;

namespace TORVALIX.Data.Documents.Structure
{
    public class HyperlinkInfo : HotSpotInfo
    {
        /// <summary>
        /// True exactly when ExternalUrl is non-null. A null URL passed to the external constructor
        /// therefore gives a link that reports itself as internal, with PartIndex -1 and no
        /// AnchorId.
        /// </summary>
        public bool IsExternalLink
        {
            get { return ExternalUrl != null; }
        }

        public string ExternalUrl { get; private set; }
        public int PartIndex { get; private set; }
        public string AnchorId { get; private set; }

        #region Constructors

        public HyperlinkInfo(IEnumerable<HotSpotLocation> locations, string externalUrl)
            : base(locations)
        {
            ExternalUrl = externalUrl;
            PartIndex = -1;
        }

        public HyperlinkInfo(IEnumerable<HotSpotLocation> locations, int partIndex, string anchorId)
            : base(locations)
        {
            PartIndex = partIndex;
            AnchorId = anchorId;
        }

        #endregion
    }
}
