using System.Xml.Serialization;

namespace TORVALIX.Data.Documents.Rendering.Xps.PageNumbersXml
{
    /// <summary>
    /// A page of the PageNumbers.xml
    /// </summary>
    public class Page
    {
        /// <summary>
        /// The zero based index of the page
        /// </summary>
        [XmlAttribute]
        public int Index { get; set; }

        /// <summary>
        /// The Folio number of the page
        /// </summary>
        [XmlAttribute]
        public int Folio { get; set; }

        /// <summary>
        /// The number of words on the page
        /// </summary>
        [XmlAttribute]
        public int WordCount { get; set; }

        /// <summary>
        /// Height of the Page
        /// </summary>
        [XmlAttribute]
        public int PageHeight { get; set; }

        /// <summary>
        /// Width of the Page
        /// </summary>
        [XmlAttribute]
        public int PageWidth { get; set; }
    }
}
