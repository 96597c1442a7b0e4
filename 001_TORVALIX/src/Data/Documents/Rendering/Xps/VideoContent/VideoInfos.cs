using System.Collections.Generic;
using System.Xml.Serialization;
namespace TORVALIX.Data.Documents.Rendering.Xps.VideoContent
{
    /// <summary>
    /// Service Data for Videoinfos. Class named as VideoInfos to maintain naming convention with other files
    /// </summary>
    [XmlRoot("Videoinfos")]
    public class VideoInfos
    {
        /// <summary>
        /// XML names are fixed by the attributes ("Videoinfos", "VideoinfosList", "Videoinfo"), so
        /// renaming these properties does not change the file format.
        /// </summary>
        [XmlElement("VideoinfosList")]
        public VideoInfosList VideoInfosList { get; set; }
    }

    /// <summary>
    /// Service Data for VideoinfosList
    /// </summary>
    public class VideoInfosList
    {
        [XmlElement("Videoinfo")]
        public List<VideoInfo> VideoInfoArray { get; set; }
    }

    /// <summary>
    /// Service Data for Videoinfo
    /// </summary>
    public class VideoInfo
    {
        /// <summary>
        /// Read from the VideoinfoID attribute, not from one named ID.
        /// </summary>
        [XmlAttribute("VideoinfoID")]
        public string ID { get; set; }

        [XmlAttribute]
        public int Page { get; set; }

        /// <summary>
        /// Region given as left, top, width and height integers.
        /// </summary>
        [XmlAttribute]
        public int DisplayRegionLeft { get; set; }

        [XmlAttribute]
        public int DisplayRegionTop { get; set; }

        [XmlAttribute]
        public int DisplayRegionWidth { get; set; }

        [XmlAttribute]
        public int DisplayRegionHeight { get; set; }

        /// <summary>
        /// Both URIs are kept as strings and not validated here.
        /// </summary>
        [XmlAttribute]
        public string NavigateUri { get; set; }

        [XmlAttribute]
        public string CoverImageUri { get; set; }
    }
    
}
