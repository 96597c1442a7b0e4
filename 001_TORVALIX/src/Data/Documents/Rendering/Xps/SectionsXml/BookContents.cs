/*
 * XmlSerializer object model for a book's contents: two string flags, a list of page ranges and a
 * list of named, levelled sections. FlowReference is a separate serializable pair of strings that
 * no other type here uses.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace TORVALIX.Data.Documents.Rendering.Xps.SectionsXml
{
    public class BookContents
    {
        /// <summary>
        /// These flags stay raw strings, and nothing in this file parses them to bool.
        /// </summary>
        [XmlAttribute]
        public string ReadOutLoudFlow { get; set; }
        [XmlAttribute]
        public string NoTextFlowView { get; set; }
        /// <summary>
        /// PageLocations and Sections have no XmlElement attribute, so they appear as child
        /// elements named after the properties.
        /// </summary>
        public PageLocations PageLocations { get; set; }
        public Sections Sections { get; set; }
    }

    public class PageLocations
    {
        /// <summary>
        /// XmlElement makes PageRange entries direct children of PageLocations, with no further
        /// wrapper.
        /// </summary>
        [XmlElement("PageRange")]
        public List<PageRange> PageRangeArray { get; set; }

        /// <summary>
        /// This indexer does not guard against a null list, so reading it when no PageRange was
        /// loaded throws.
        /// </summary>
        public PageRange this[int index]
        {
            get { return PageRangeArray[index]; }
        }
    }

    public class PageRange
    {
        [XmlAttribute]
        public int Start { get; set; }
        [XmlAttribute]
        public int End { get; set; }
        [XmlAttribute]
        public string Source { get; set; }
    }

    public class Sections
    {
        [XmlElement("Section")]
        public List<Section> SectionsArray { get; set; }

        /// <summary>
        /// Like the PageRange indexer, this throws if SectionsArray is null.
        /// </summary>
        public Section this[int index]
        {
            get { return SectionsArray[index]; }
        }
    }

    public class Section
    {
        [XmlAttribute]
        public int PageIndex { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public int Level { get; set; }
    }

    public class FlowReference
    {
        [XmlAttribute]
        public string Source { get; set; }
        /// <summary>
        /// PageIndices is a single string, and it is not split here.
        /// </summary>
        [XmlAttribute]
        public string PageIndices { get; set; }
    }
}
