/*
 * Reads a <State> XML document with no namespace into a flat set of site, session, client and user
 * properties. Create builds a new XmlSerializer on each call and reads the stream directly;
 * malformed XML makes Deserialize throw InvalidOperationException to the caller. Each property
 * maps to a child element of the same name. SessionStatus and the language, location and currency
 * elements use CodedElement to keep a code attribute plus text. An absent int element leaves its
 * property at 0.
 */
using System.Xml.Serialization;
using System.IO;

namespace TORVALIX.Store.Services
{
    [XmlRoot( Namespace = null, ElementName = "State")]
    [XmlType( Namespace = null, TypeName = "State")]
    public class DralaLixState
    {
        public static DralaLixState Create(Stream stream)
        {
            var serializer = new XmlSerializer(typeof(DralaLixState));
            return serializer.Deserialize(stream) as DralaLixState;
        }

        public string SiteKey { get; set; }
        public int SiteNum { get; set; }
        public string SiteName { get; set; }
        public string SessionId { get; set; }

        [XmlElement("SessionStatus")]
        public CodedElement SessionStatus { get; set; }
        
        public int SessionCount { get; set; }
        public string ClientDomain { get; set; }

        [XmlElement("ClientLanguage")]
        public CodedElement ClientLanguage { get; set; }

        [XmlElement("ClientLocation")]
        public CodedElement ClientLocation { get; set; }

        [XmlElement("ClientCurrency")]
        public CodedElement ClientCurrency { get; set; }

        public string ClientUserAgent { get; set; }
        public string ClientIPAddress { get; set; }
        public int UserNum { get; set; }
        public string UserAuthenticated { get; set; }
    }
}
