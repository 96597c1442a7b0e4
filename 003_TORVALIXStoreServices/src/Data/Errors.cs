using System.Collections.Generic;
using System.Xml.Serialization;

namespace TORVALIX.Store.Data
{
    /// <summary>
    /// The &lt;Errors count=".."&gt; list of a gateway reply: &lt;Error&gt;&lt;ErrorCode/&gt;&lt;ErrorText/&gt;&lt;/Error&gt; items.
    /// </summary>
    public class Errors
    {
        public Errors()
        {
            Error = new List<ErrorsError>();
        }

        /// <summary>
        /// The number of errors, as the reply gives it ("0" when there are none).
        /// </summary>
        [XmlAttribute]
        public string count { get; set; }

        /// <summary>
        /// The errors.
        /// </summary>
        [XmlElement("Error")]
        public List<ErrorsError> Error { get; set; }
    }

    /// <summary>
    /// One error of a gateway reply.
    /// </summary>
    public class ErrorsError
    {
        /// <summary>
        /// The gateway error code; "BTError" plus the code names its message.
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// The server's text for the error.
        /// </summary>
        public string ErrorText { get; set; }
    }
}
