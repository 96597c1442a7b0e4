using System.IO;
using System.Text;
using System.Xml.Serialization;
using TORVALIX.Data.Documents.Rendering.Xps.AudioXml;
using TORVALIX.Data.Documents.Rendering.Xps.RtxFile;
using Xunit;

namespace Midezo.Tests.Reading
{
    /// <summary>
    /// The read-along timing files of XPS books: the .rtx word timings and Audio.xml.
    /// </summary>
    public class AudioTimingFileTests
    {
        [Fact]
        public void RtxKeepsTimedWordLinesAfterTheHeader()
        {
            const string rtx = "0 header line is skipped 9,9,9\n"
                + "0 100 250 hello 3,1,7\n"
                + "# comment 1,1,1\n"
                + "0 250 400 world, 3,1,8\n";
            var words = new RtxCollection(new MemoryStream(Encoding.ASCII.GetBytes(rtx)), 2);

            Assert.Equal(2, words.Count);
            Assert.Equal(100, words[0].Time1);
            Assert.Equal(250, words[0].Time2);
            Assert.Equal("hello", words[0].Word);
            Assert.Equal(2, words[0].AudioFileIndex);
            Assert.Equal("3,1,8", words[1].ID);
            Assert.Equal(3, words[1].PageIdx);
            Assert.Equal(1, words[1].BlockIdx);
            Assert.Equal(8, words[1].WordIdx);
            Assert.Equal("world,", words[1].Word);
        }

        [Fact]
        public void AudioXmlGivesPagesWithTheirSegments()
        {
            const string xml = "<Pages>"
                + "<Page PageIndex=\"4\"><AudioSegment TimeIndex=\"1\" TimeOffset=\"1500\"><AudioRef AudioRefIndex=\"2\" /></AudioSegment>"
                + "<AudioSegment TimeIndex=\"2\" TimeOffset=\"0\"><AudioRef AudioRefIndex=\"3\" /></AudioSegment></Page>"
                + "<Page PageIndex=\"5\" />"
                + "</Pages>";
            var pages = (Pages)new XmlSerializer(typeof(Pages)).Deserialize(new StringReader(xml));

            Assert.Equal(2, pages.PageArray.Count);
            Assert.Equal(4, pages[0].PageIndex);
            Assert.Equal(1500, pages[0].AudioSegmentArray[0].TimeOffset);
            Assert.Equal(3, pages[0].AudioSegmentArray[1].AudioRef.AudioRefIndex);
            Assert.Equal(5, pages[1].PageIndex);
        }
    }
}
