/*
 * Holds one word's text, its bounding rectangle and its layout flags. It maps between character
 * offsets and horizontal positions by assuming the characters are spread evenly across the
 * rectangle. The image constructor sets IsImage and leaves the line and paragraph flags false. The
 * text-word constructor sets those flags and leaves IsImage false.
 */
using System;
using System.Windows;

namespace TORVALIX.Data.Documents.Structure
{
    public sealed class WordInfo
    {
        public string Word { get; private set; }
        public Rect WordRect { get; private set; }
        public bool IsImage { get; private set; }
        public bool IsStartOfLine { get; private set; }
        public bool IsEndOfLine { get; private set; }
        public bool IsStartOfPara { get; private set; }
        /// <summary>
        /// Neither constructor sets this, so it stays 0 until a caller assigns it.
        /// </summary>
        public int CharacterPosition { get; set; }

        public int WordLength
        {
            // A null Word counts as length 0.
            get { return Word != null ? Word.Length : 0; }
        }

        /// <summary>
        /// Constructor used for image word.
        /// </summary>
        /// <param name="word"></param>
        /// <param name="wordRect"></param>
        /// <param name="isImage"></param>
        public WordInfo(string word, Rect wordRect, bool isImage)
        {
            Word = word;
            WordRect = wordRect;
            IsImage = isImage;
        }

        /// <summary>
        /// Constructor used for OCR words.
        /// </summary>
        /// <param name="word"></param>
        /// <param name="wordRect"></param>
        /// <param name="isStartOfLine"></param>
        /// <param name="isEndOfLine"></param>
        /// <param name="isStartOfPara"></param>
        public WordInfo(string word, Rect wordRect, bool isStartOfLine, bool isEndOfLine, bool isStartOfPara)
        {
            Word = word;
            WordRect = wordRect;
            IsStartOfLine = isStartOfLine;
            IsEndOfLine = isEndOfLine;
            IsStartOfPara = isStartOfPara;
        }

        /// <summary>
        /// Returns 0 for an empty rectangle.
        /// </summary>
        public double GetHorizontalPosition(int characterIndex)
        {
            if (WordRect.IsEmpty)
                return 0;



            // The length is floored at 1 to avoid dividing by zero, and the index is clamped to
            // the range 0 to length. Example: "hello" in a rectangle with Left 100 and Width 50
            // maps index 2 to 100 + 0.4 * 50 = 120. An index of 9 clamps to 5 and gives 150.
            int wordLength = Math.Max(1, WordLength);
            double percentageAlongWord = (double)Math.Max(0, Math.Min(characterIndex, wordLength)) / wordLength;

            return WordRect.Left + percentageAlongWord * WordRect.Width;
        }

        public int GetClosestCharacterIndex(double horizontalPosition)
        {
            // Returns 0 for an empty or zero-width rectangle, which also avoids dividing by zero.
            if (WordRect.IsEmpty || WordRect.Width == 0)
                return 0;

            // The position is clamped into the rectangle and scaled by the word length. Example:
            // "hello" with Left 100 and Width 50 maps x 133 to 0.66 * 5 = 3.3, which becomes index
            // 3. Points left of the rectangle give 0 and points right of it give 5. Math.Round
            // rounds halves to even, so 2.5 becomes 2.
            double percentageAlongWord = Math.Max(0, Math.Min(horizontalPosition - WordRect.Left, WordRect.Width)) / WordRect.Width;
            return (int)Math.Round(WordLength * percentageAlongWord);
        }

        public override string ToString()
        {
            // Returns Word as it is, so it is null when the word text is null.
            return (Word);
        }
    }
}
