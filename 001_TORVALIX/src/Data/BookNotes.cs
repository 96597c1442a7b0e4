/*
 * Keeps a book's notes as an observable list and maps it to XML. WriteXml writes only a
 * BookNoteList element, and ReadXml looks for that element inside an enclosing BookNotes element,
 * which must be the reader's current node.
 */
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TORVALIX.Data
{
    public class BookNotes : ObservableCollection<BookNote>, IXmlSerializable
    {
        #region IXmlSerializable members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("BookNoteList");
            foreach (BookNote note in this)
            {
                note.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        
        public void ReadXml(XmlReader reader)
        {
            // The list is cleared first, so a reader that is not on BookNotes leaves it empty
            // rather than merged.
            Clear();

            if (reader.LocalName == "BookNotes")
            {
                //Move to the BookNoteList element
                if (reader.ReadToDescendant("BookNoteList"))
                {
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "BookNoteList")
                    {
                        reader.Read(); //BookNoteList/BookNote

                        if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "BookNote")
                        {
                            // Each note's ReadXml leaves the reader past its end tag, so the loop
                            // stops at the first node that is not a BookNote.
                            while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "BookNote")
                            {
                                BookNote note = new BookNote();
                                note.ReadXml(reader);
                                this.Add(note);
                            }
                        }

                        // Steps past the BookNoteList end tag.
                        reader.Read(); //End of BookNoteList
                    }
                }

            }
        }

        #endregion
    }
}
