using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace TORVALIX.Data.Documents.Access
{
    /// <summary>
    /// The rights of an XPS book, read from its Rights.xml part. A value the part does not give,
    /// or a missing part, counts as not allowed (0 for the shares).
    /// </summary>
    public class XpsRights : IRights
    {
        private const string RightsSubPath = "Other/TORVALIX/Rights.xml";

        public XpsRights(XpsDocumentAccess access)
        {
            XDocument rights = null;
            string path = access.DocumentPath + RightsSubPath;
            if (access.PartExists(path))
            {
                using (XmlReader reader = XmlReader.Create(access.GetDecryptedStream(path, true)))
                {
                    rights = XDocument.Load(reader);
                }
            }

            CopyAndPaste = Flag(rights, "CopyAndPaste");
            AllowedPercentage = Number(rights, "AllowedPercentage");
            PrintPages = Flag(rights, "PrintPages");
            AllowedPercentagePrint = Number(rights, "AllowedPercentagePrint");
            BookTotalWords = Number(rights, "BookTotalWords");
            IsTextToSpeechEnabled = Flag(rights, "IsTextToSpeechEnabled");
        }

        public bool CopyAndPaste { get; private set; }
        public int AllowedPercentage { get; private set; }
        public bool PrintPages { get; private set; }
        public int AllowedPercentagePrint { get; private set; }
        public int BookTotalWords { get; private set; }
        public bool IsTextToSpeechEnabled { get; private set; }

        /// <summary>
        /// "true" or "1" (any case) in the value of that name.
        /// </summary>
        private static bool Flag(XDocument rights, string name)
        {
            string value = Find(rights, name);
            return value != null && XmlConvert.ToBoolean(value.Trim().ToLowerInvariant());
        }

        private static int Number(XDocument rights, string name)
        {
            string value = Find(rights, name);
            return value == null ? 0 : XmlConvert.ToInt32(value.Trim());
        }

        /// <summary>
        /// The value of the first attribute, else element, of that name anywhere in the part, or
        /// null.
        /// </summary>
        private static string Find(XDocument rights, string name)
        {
            if (rights == null)
                return null;

            return (string)rights.Descendants().Attributes(name).FirstOrDefault()
                ?? (string)rights.Descendants(name).FirstOrDefault();
        }
    }
}
