/*
 * Reads a stream line by line, skips its first line, and builds an Rtx for every later line that
 * begins with the character 0, tagging each with the given audio file index.
 */
using System.Collections.Generic;
using System.IO;

namespace TORVALIX.Data.Documents.Rendering.Xps.RtxFile
{
    public class RtxCollection : List<Rtx>
    {
        
        public RtxCollection(Stream stream, int audioFileIndex)
        {
            var streamReader = new StreamReader(stream);
            streamReader.ReadLine();
            string strLine = null;
            while ((strLine = streamReader.ReadLine()) != null)
            {
                // An empty line has no character 0 to index, so it throws
                // IndexOutOfRangeException.
                if (strLine[0] == '0')
                {
                    Add(new Rtx(strLine,audioFileIndex));
                }
            }
        }
    }
}
