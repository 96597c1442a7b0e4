/*
 * A hot spot with exactly one location, plus the media URL, its MediaType and a flag for playing
 * in place. All values are fixed at construction.
 */
namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// Contains info about a media element.
    /// </summary>
    public class MediaInfo : HotSpotInfo
    {
        public string MediaUrl { get; private set; }
        public MediaType MediaType { get; private set; }
        public bool PlayInPlace { get; private set; }

        #region Constructors

        public MediaInfo(HotSpotLocation location, string mediaUrl, MediaType mediaType, bool playInPlace)
            : base(location)
        {
            MediaUrl = mediaUrl;
            MediaType = mediaType;
            PlayInPlace = playInPlace;
        }

        #endregion
    }
}
