using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    public class AudioWordSelectMessage
    {
        public TextPosition Position { get; private set; }

        /// <summary>
        /// Indicates the selection is due to new page navigation
        /// and should be automatically read.
        /// </summary>
        public bool IsAutoPlay { get; private set; }

        /// <summary>
        /// Leaves IsAutoPlay false, so the selected word is not read automatically.
        /// </summary>
        public AudioWordSelectMessage(TextPosition position)
            : this(position, false)
        {
        }

        public AudioWordSelectMessage(TextPosition position, bool isAutoPlay)
        {
            Position = position;
            IsAutoPlay = isAutoPlay;
        }
    }
}
