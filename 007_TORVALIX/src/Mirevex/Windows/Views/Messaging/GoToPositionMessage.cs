/*
 * Carries a text position fixed at construction. IsSearchNavigation stays settable and defaults to
 * false unless the sender sets it.
 */
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class GoToPositionMessage
    {
        public GoToPositionMessage(TextPosition textPosition)
        {
            TextPosition = textPosition;
        }

        public TextPosition TextPosition { get; private set; }
        
        public bool IsSearchNavigation { get; set; }
    }
}
