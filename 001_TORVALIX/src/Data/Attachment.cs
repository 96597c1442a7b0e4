/*
 * Stores a note attachment as a NoteType plus an untyped data value, and serializes it to and from
 * one Attachment XML element with attributes. WriteXml always writes Data and Type, and adds an
 * Image or Link attribute for those two types. ReadXml reads the same attributes back, and for
 * images it turns the stored path into a Uri only when that file exists locally.
 */
namespace TORVALIX.Data
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// Generic storage of a file; only the type is specified. The data is a URL.
    /// Equally useful for AV or textual data.
    /// </summary>
    public class Attachment : IXmlSerializable
    {
        #region Properties

        /// <summary>
        /// Gets or sets the type of object.
        /// </summary>
        /// <value>The Enum value.(NoteType)</value>
        public NoteType Type { get; set; }

        /// <summary>
        /// Gets or sets the object data
        /// </summary>
        /// <value>The URI.</value>
        public object Data { get; set; }

        #endregion
        #region Methods

        public Attachment()
        {
        }

        public Attachment(object data, NoteType type)
        {
            Data = data;
            Type = type;
        }

        /// <summary>
        /// Only Image attachments report that they need storage; every other NoteType returns
        /// false.
        /// </summary>
        public bool RequiresStorage()
        {
            if (Type == NoteType.Image)
                return true;
            return false;
        }

        #region IXmlSerializable
        public void WriteXml(XmlWriter writer)
        {
            // WriteXml writes its own Attachment element, which is the name ReadXml checks for
            // before reading anything.
            writer.WriteStartElement("Attachment");
            writer.WriteAttributeString("Data", Data.ToString());
            writer.WriteAttributeString("Type", Enum.GetName(typeof(NoteType), Type));

            switch (Type)
            {
                case NoteType.Image:
                    {
                        writer.WriteAttributeString("Image", Data.ToString());
                        break;
                    }
                case NoteType.Link:
                    {
                        writer.WriteAttributeString("Link", Data.ToString());
                        break;
                    }
            }

            writer.WriteEndElement();
        }
        public void ReadXml(XmlReader reader)
        {
            if (reader.LocalName == "Attachment")
            {

                Data = reader["Data"];
                // Enum.Parse throws for a missing or unknown Type name, so such an element stops
                // reading here.
                Type = (NoteType)Enum.Parse(typeof(NoteType), reader["Type"]);

                switch (Type)
                {
                    case NoteType.Image:
                        {
                            string attVal = reader["Image"];
                            Uri offset = new Uri(attVal);
                            // If the file does not exist, Data keeps the plain string read from
                            // the Data attribute instead of a Uri.
                            if (File.Exists(offset.LocalPath))
                                Data = offset;
                            break;
                        }
                    case NoteType.Link:
                        {
                            Data = reader["Link"];
                            break;
                        }
                }

                // Moves the reader past the Attachment element so the caller continues with the
                // next node.
                reader.Read();
            }
        }


        public XmlSchema GetSchema()
        {
            return null;
        }
        #endregion

        #endregion

    }
}
