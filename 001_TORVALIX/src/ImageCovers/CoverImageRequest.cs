/*
 * One cover download request; next chains further requests for the same ISBN that
 * ImageCoverAccessor merged into this queued one.
 */
using System;

namespace TORVALIX.ImageCovers
{
    public class CoverImageRequest
    {
        #region Properties

        public object Client { get; set; }

        public CoverSize CoverSize { get; set; }

        public string ISBN { get; set; }

        public Action<CoverImageResponse> Callback { get; set; }

        public CoverImageRequest next { get; set; }
        #endregion
    }
}
