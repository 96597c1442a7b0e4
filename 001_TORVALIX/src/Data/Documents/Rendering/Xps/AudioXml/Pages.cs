using System.Collections.Generic;
using System.Xml.Serialization;

namespace TORVALIX.Data.Documents.Rendering.Xps.AudioXml
{
    /// <summary>
    /// class to serialize/deserialize a list of audio files and segments
    /// </summary>
    public class Pages
    {
        /// <summary>
        /// Each item is written as its own Page element directly under Pages, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement("Page")]
        public List<Page> PageArray { get; set; }

        /// <summary>
        /// The index is the position in PageArray, not the PageIndex attribute. An index out of
        /// range throws ArgumentOutOfRangeException.
        /// </summary>
        public Page this[int index]
        {
            get { return PageArray[index]; }
        }
    }


    /// <summary>
    /// class to serialize/deserialize a page and a list of associated audio Segments
    /// </summary>
    public class Page
        {
            [XmlAttribute]
            public int PageIndex { get; set; }

            [XmlElement("AudioSegment")]
            public List<AudioSegment> AudioSegmentArray { get; set; }
        }

    /// <summary>
    /// Serializable class that defines a base-one audio segment definition
    /// </summary>
    public class AudioSegment
        {
            [XmlAttribute] 
            public int TimeIndex { get; set; }

            [XmlAttribute] 
            public int TimeOffset { get; set; }

            public AudioRef AudioRef { get; set; }
        }

    /// <summary>
    /// Serializable class to point to a base-one index-based location a file in the AudioXml class's 
    /// AudioArray list of string audio file paths
    /// </summary>
    public class AudioRef
        {
            [XmlAttribute] 
            public int AudioRefIndex { get; set; }
        }
}
