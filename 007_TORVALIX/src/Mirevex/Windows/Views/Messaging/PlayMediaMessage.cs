/*
 * Sealed, immutable pairing of a MediaInfo with a screen rectangle. Rect is a struct, so the
 * stored rectangle is a copy the sender cannot later alter.
 */
using TORVALIX.Data.Documents.Structure;
using System.Windows;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public sealed class PlayMediaMessage
    {
        // Class to play media item
        public PlayMediaMessage(MediaInfo mediaInfo, Rect screenRect)
        {
            MediaInfo = mediaInfo;
            ScreenRect = screenRect;
        }
        public MediaInfo MediaInfo { get; private set; }
        public Rect ScreenRect { get; private set; }
    }
}
