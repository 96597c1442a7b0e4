/*
 * Parses one space-separated text line into two integers, a word and an optional comma-separated
 * id. The id is split into page, block and word indices. The caller supplies the audio file index
 * that tags the result.
 */
using System.Text.RegularExpressions;

namespace TORVALIX.Data.Documents.Rendering.Xps.RtxFile
{
    public class Rtx
    {
        public int Time1 { get; protected set; }
        public int Time2 { get; protected set; }
        public int AudioFileIndex { get; protected set; }
        public string Word { get; protected set; }
        public string ID { get; set; }
        public int PageIdx;
        public int BlockIdx;
        public int WordIdx;
        /// <summary>
        /// The regex is static and compiled, so every instance shares one compiled pattern.
        /// </summary>
        private static readonly Regex reID = new Regex("[0-9]+,[0-9]+,[0-9]+", RegexOptions.Compiled);

        /// <summary>
        /// Each index points one past a space. For "0 100 250 hello 3,2,7" the indices are 2, 6, 10
        /// and 16, giving Time1 100, Time2 250 and Word hello. If a space is missing, IndexOf
        /// returns -1 and Substring throws.
        /// </summary>
        public Rtx(string str, int audioFileIndexArg)
        {
            int firstIndex = str.IndexOf(' ') + 1;
            int secondIndex = str.IndexOf(' ', firstIndex) + 1;
            int thirdIndex = str.IndexOf(' ', secondIndex) + 1;
            int fourthIndex = str.IndexOf(' ', thirdIndex) + 1;

            Time1 = int.Parse(str.Substring(firstIndex, secondIndex - firstIndex - 1));
            Time2 = int.Parse(str.Substring(secondIndex, thirdIndex - secondIndex - 1));
            Word = str.Substring(thirdIndex, fourthIndex - thirdIndex - 1);
            AudioFileIndex = audioFileIndexArg;
            // The first digits,digits,digits match anywhere in the line becomes ID. If there is no
            // match, ID stays null and the three indices stay 0.
            MatchCollection mc = reID.Matches(str);

            if (mc.Count > 0)
            {
                this.ID = mc[0].Value;
                int.TryParse(ID.Split(',')[0], out PageIdx);
                int.TryParse(ID.Split(',')[1], out BlockIdx);
                int.TryParse(ID.Split(',')[2], out WordIdx);
            }
        }
    }
}
