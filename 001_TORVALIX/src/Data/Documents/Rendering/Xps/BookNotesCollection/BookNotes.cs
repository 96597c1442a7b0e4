/*
 * XmlSerializer object model for a set of notes: BookNotes holds BookNote entries, and each
 * BookNote holds page and Start/End integers, several text values and a list of Attachment
 * entries. Every scalar value is read from or written to an XML attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TORVALIX.Data.Documents.Rendering.Xps.BookNotesCollection
{
    public class BookNotes
    {
        /// <summary>
        /// This list has no XmlElement attribute, so XmlSerializer writes it as a BookNoteList
        /// wrapper element with one BookNote child per entry.
        /// </summary>
        public List<BookNote> BookNoteList { get; set; }
    }

    public class BookNote
    {
        [XmlAttribute]
        public int Page { get; set; }

        [XmlAttribute]
        public int Start { get; set; }

        [XmlAttribute]
        public int End { get; set; }

        [XmlAttribute]
        public string LocText { get; set; }

        [XmlAttribute]
        public string Text { get; set; }

        [XmlAttribute]
        public string Excerpt { get; set; }

        [XmlAttribute]
        public string ChapterName { get; set; }

        /// <summary>
        /// Created is kept as the raw attribute string, and no date parsing happens here.
        /// </summary>
        [XmlAttribute]
        public string Created { get; set; }

        /// <summary>
        /// This list also serializes as an Attachments wrapper element holding Attachment children.
        /// </summary>
        public List<Attachment> Attachments { get; set; }
    }

    public class Attachment
    {
        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string Data { get; set; }

        [XmlAttribute]
        public string Image { get; set; }

        [XmlAttribute]
        public string Link { get; set; }
    }
}
