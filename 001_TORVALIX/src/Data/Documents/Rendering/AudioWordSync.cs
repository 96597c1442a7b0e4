using System.Windows;

namespace TORVALIX.Data.Documents.Rendering
{
    /// <summary>
    /// Audio timing of one word.
    /// </summary>
    public class AudioWordSync
    {
        public int BegTime { get; set; }
        public int EndTime { get; set; }
        public int PageIndex { get; set; }
        public string Word { get; set; }

        /// <summary>
        /// "page,block,word" indices of the word.
        /// </summary>
        public string WordID { get; set; }

        public Rect Rectangle { get; set; }
        public int BlockId { get; set; }

        /// <summary>
        /// Index of the audio file the word is spoken in.
        /// </summary>
        public int AudioFileIndex { get; set; }

        /// <summary>
        /// The word index within its block, the third field of WordID.
        /// </summary>
        public int GetWordIndex()
        {
            return int.Parse(WordID.Split(',')[2]);
        }
    }
}
