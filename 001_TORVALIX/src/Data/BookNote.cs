/*
 * Stores a note tied to a text position in a book, with its text, excerpt, chapter, creation time,
 * sharing flags and attachments, and converts it to and from XML by hand. WriteXml emits one
 * BookNote element whose attributes carry the fields, followed by an Attachments child that each
 * Attachment writes into. ReadXml expects the reader on that BookNote start tag and leaves it past
 * the note's end tag, which the loop in BookNotes relies on.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using TORVALIX.Windows.Documents;
using TORVALIX.Globalization;

namespace TORVALIX.Data
{
    [System.Serializable]
    public class BookNote : IXmlSerializable 
    {
        public KTextPointer Location { get; set; }

        public string Text { get; set; }

        public string Excerpt { get; set; }

        public string ChapterName { get; set; }

        public DateTime Created { get; set; }

        public string EditTooltip { get; set; }

        public Boolean SharedOnFacebook { get; set; }

        public Boolean SharedOnTwitter { get; set; }

        public Boolean SharedOnLinkedIn { get; set; }

        [XmlIgnore]
        public ObservableCollection<Attachment> Attachments { get; set; }
        
        #region Ctor
        public BookNote()
        {
            this.Attachments = new ObservableCollection<Attachment>();
        }
        #endregion

        #region Implementation of IXmlSerializable
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("BookNote");
            // Location, Location.Text, Excerpt and ChapterName must be non-null here, since
            // ToString is called on each; only Text falls back to an empty string.
            writer.WriteAttributeString("Page", this.Location.Page.ToString());
            writer.WriteAttributeString("Start", this.Location.Start.ToString());
            writer.WriteAttributeString("End", this.Location.End.ToString());
            writer.WriteAttributeString("LocText", this.Location.Text.ToString());
            writer.WriteAttributeString("Text", this.Text != null ? this.Text.ToString() : "");
            writer.WriteAttributeString("Excerpt", this.Excerpt.ToString());
            writer.WriteAttributeString("ChapterName", this.ChapterName.ToString());
            // Written as UTC text in the current culture's format; ReadXml parses it back with
            // Convert.ToDateTime, so both sides need the same culture.
            writer.WriteAttributeString("Created", this.Created.ToUniversalTime().ToString());
            writer.WriteAttributeString("SharedOnFacebook", this.SharedOnFacebook.ToString());
            writer.WriteAttributeString("SharedOnTwitter", this.SharedOnTwitter.ToString());
            writer.WriteAttributeString("SharedOnLinkedIn", this.SharedOnLinkedIn.ToString());

            writer.WriteStartElement("Attachments");
            foreach (Attachment a in Attachments)
            {
                a.WriteXml(writer);
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            if (reader.LocalName == "BookNote")
            {
                if (this.Location == null)
                    this.Location = new KTextPointer();

                // Page, Start, End and LocText must be present, because a missing attribute is
                // null and reading its Length throws; an empty attribute keeps the Location's
                // existing value.
                if (reader["Page"].Length > 0)
                    this.Location.Page = Convert.ToInt32(reader["Page"]);

                if (reader["Start"].Length > 0)
                    this.Location.Start = Convert.ToInt32(reader["Start"]);

                if (reader["End"].Length > 0)
                    this.Location.End = Convert.ToInt32(reader["End"]);

                if (reader["LocText"].Length > 0)
                    this.Location.Text = reader["LocText"];

                this.Text = reader["Text"];
                this.Excerpt = reader["Excerpt"];
                this.ChapterName = reader["ChapterName"];
                this.Created = Convert.ToDateTime(reader["Created"]);
                // SpecifyKind marks the parsed time as UTC without shifting it, which matches the
                // ToUniversalTime applied when writing.
                this.Created = DateTime.SpecifyKind(this.Created, DateTimeKind.Utc);
                // EditTooltip is not written, so every read sets it from the localized string.
                this.EditTooltip = "notes_editor_edit_note_tt".Lookup();
                // Only the exact text "True", as Boolean.ToString writes it, sets a flag; "true"
                // or a missing attribute gives false.
                this.SharedOnFacebook = String.Equals(reader["SharedOnFacebook"], Boolean.TrueString);
                this.SharedOnTwitter = String.Equals(reader["SharedOnTwitter"], Boolean.TrueString);
                this.SharedOnLinkedIn = String.Equals(reader["SharedOnLinkedIn"], Boolean.TrueString);

                // Moves from the BookNote start tag to its first child.
                reader.Read(); //BookNote/Attachments

                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Attachments")
                {
                    if (!reader.IsEmptyElement)
                    {
                        reader.Read(); //Attachments/Attachment

                        if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Attachment")
                        {                           
                            // Each Attachment.ReadXml call must move the reader past its own
                            // element, or this loop never ends.
                            while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Attachment")
                            {
                                Attachment a = new Attachment();
                                a.ReadXml(reader);
                                Attachments.Add(a);
                            }
                        }
                    }

                    // Steps past the Attachments end tag, or past the element itself when it was
                    // empty.
                    reader.Read(); //BookNote
                }

                // Steps past the BookNote end tag so that the caller sees the next sibling.
                reader.Read(); //End of Book Note
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }
        #endregion
   
    }
}
