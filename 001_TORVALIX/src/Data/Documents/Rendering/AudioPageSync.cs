using System.Collections.Generic;
using System.Linq;

namespace TORVALIX.Data.Documents.Rendering
{
    /// <summary>
    /// Audio timing of one page: its streams, word timings and block outlines. Times are in the
    /// units of the book's timing files.
    /// </summary>
    public class AudioPageSync
    {
        public AudioPageSync()
        {
            AudioStreamNames = new List<string>();
            AudioStreamOffsets = new List<int>();
            AudioStreamFileIndices = new List<int>();
            WordSync = new List<AudioWordSync>();
            BlockRectangles = new List<BlockBoundingRect>();
        }

        public int PageIndex { get; set; }
        public int BegTime { get; set; }
        public int EndTime { get; set; }

        /// <summary>
        /// Names of the audio streams the page plays; parallel to the two lists below.
        /// </summary>
        public List<string> AudioStreamNames { get; private set; }
        public List<int> AudioStreamOffsets { get; private set; }
        public List<int> AudioStreamFileIndices { get; private set; }

        /// <summary>
        /// Word timings in timing-file order.
        /// </summary>
        public List<AudioWordSync> WordSync { get; private set; }

        public List<BlockBoundingRect> BlockRectangles { get; private set; }

        /// <summary>
        /// The timing of the word with the given "page,block,word" ID, or null.
        /// </summary>
        public AudioWordSync GetWordSyncByID(string wordId)
        {
            return WordSync.FirstOrDefault(w => w.WordID == wordId);
        }

        /// <summary>
        /// The first timed word on the given page, or null.
        /// </summary>
        public AudioWordSync GetFirstWordOnPageSync(int pageIndex)
        {
            return WordSync.FirstOrDefault(w => w.PageIndex == pageIndex);
        }
    }
}
