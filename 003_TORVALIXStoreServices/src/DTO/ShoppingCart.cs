using System.Xml.Linq;
using System.Xml.Serialization;

namespace TORVALIX.Store.Services.DTO
{
    /// <summary>
    /// The shopping cart as the gateway returns it in &lt;OutputData&gt;: one &lt;CartOutput&gt; with
    /// its &lt;CartLineOut&gt; lines and &lt;Totals&gt;. All amounts stay the strings received.
    /// </summary>
    [XmlRoot("OutputData", Namespace = "")]
    public class ShoppingCart
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(ShoppingCart));

        /// <summary>
        /// The &lt;CartOutput&gt; elements; the pages read the first.
        /// </summary>
        [XmlElement("CartOutput")]
        public OutputDataCartOutput[] Items { get; set; }

        /// <summary>
        /// Reads a cart from the &lt;OutputData&gt; element of a gateway reply.
        /// </summary>
        public static ShoppingCart FromXElement(XElement outputData)
        {
            using (var reader = outputData.CreateReader())
            {
                return (ShoppingCart)_serializer.Deserialize(reader);
            }
        }
    }
}
