/*
 * Maps one XML element to its code attribute and its text content.
 */
using System.Xml.Serialization;

namespace TORVALIX.Store.Services
{
    public class CodedElement
    {
        [XmlAttribute("code")]
        public string Code { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
