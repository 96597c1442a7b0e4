/*
 * Holds a list of BookRight entries and serializes them as a BookRightList element with one
 * BookRight child per entry; each entry writes and reads its own element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;

namespace TORVALIX.Data
{
    public class BookRights : List<BookRight>, IXmlSerializable
    {
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("BookRightList");

            foreach (BookRight bookRight in this)
            {
                bookRight.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Clearing first makes a read replace the contents; if the reader is not on a
            // BookRights element, the list stays empty.
            this.Clear();
            if (reader.LocalName == "BookRights")
            {
                if (reader.ReadToDescendant("BookRightList"))
                {
                    if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "BookRightList")
                    {
                        reader.Read();
                        if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "BookRight")
                        {
                            // Each BookRight.ReadXml call ends with a Read past its own element,
                            // and that is what advances this loop to the next sibling.
                            while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "BookRight")
                            {
                                BookRight serEntry = new BookRight();
                                serEntry.ReadXml(reader);
                                this.Add(serEntry);
                            }
                        }
                        // Consumes the node that ends BookRightList once no more BookRight
                        // elements follow.
                        reader.Read();
                    }
                }
            }
        }

        
    }
}
