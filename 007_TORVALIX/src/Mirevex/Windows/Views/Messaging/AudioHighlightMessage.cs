/*
 * Immutable payload pairing a text position with the word found there, plus two rectangles: one
 * for the enclosing block and one for the word itself. All four values are set once in the
 * constructor and cannot be changed afterwards.
 */
using System.Windows;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Messaging
{
    /// <summary>
    /// Message sent by the AudioControlsViewModel to update views that are being "sounded out".
    /// </summary>
    public class AudioHighlightMessage
    {
        public TextPosition TextPosition
        {
            get;
            private set;
        }
        public Rect BlockRectangle
        {
            get;
            private set;
        }
        public Rect WordRectangle
        {
            get;
            private set;
        }
        public string Word
        {
            get;
            private set;
        }

        public AudioHighlightMessage(TextPosition textPosition, Rect blockRectangle, Rect wordRectangle, string word)
        {
            TextPosition = textPosition;
            BlockRectangle = blockRectangle;
            WordRectangle = wordRectangle;
            Word = word;
        }

        /// <summary>
        /// For the word cat, the output begins "\"cat\", TextPosition:". The position and both
        /// rectangles follow, each written by its own ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format("\"{0}\", TextPosition: {1}, Block: {2}, Word: {3}", Word, TextPosition, BlockRectangle,
                WordRectangle);
        }
    }
}
