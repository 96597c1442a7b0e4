/*
 * XmlSerializer shapes for the audio references list: each AudioReference pairs an Index attribute
 * with an Audio element and a Timing element, and each of those names a file through its src
 * attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TORVALIX.Data.Documents.Rendering.Xps.ReferencesXml
{
    public class AudioReferences
    {
        [XmlElement("AudioReference")]
        public List<AudioReference> AudioReferenceArray { get; set; }

        /// <summary>
        /// Looks up by position in the list, not by the Index attribute.
        /// </summary>
        public AudioReference this[int index] { get { return AudioReferenceArray[index]; } }
    }

    public class AudioReference
    {
        [XmlAttribute]
        public int Index { get; set; }

        public Audio Audio { get; set; }

        public Timing Timing { get; set; }
    }

    public class Audio
    {
        [XmlAttribute]
        public string src { get; set; }
    }

    public class Timing
    {
        [XmlAttribute]
        public string src { get; set; }
    }
}
