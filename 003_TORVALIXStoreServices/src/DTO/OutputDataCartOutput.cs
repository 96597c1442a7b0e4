using System.Xml.Serialization;

namespace TORVALIX.Store.Services.DTO
{
    /// <summary>
    /// One &lt;CartOutput&gt; of a cart reply: its lines and its totals.
    /// </summary>
    public class OutputDataCartOutput
    {
        /// <summary>
        /// The cart lines.
        /// </summary>
        [XmlElement("CartLineOut")]
        public OutputDataCartOutputCartLineOut[] CartLineOut { get; set; }

        /// <summary>
        /// The cart totals.
        /// </summary>
        [XmlElement("Totals")]
        public OutputDataCartOutputTotals[] Totals { get; set; }
    }

    /// <summary>
    /// One &lt;CartLineOut&gt;: a product in the cart.
    /// </summary>
    public class OutputDataCartOutputCartLineOut
    {
        /// <summary>
        /// The product's keys, such as &lt;PrimaryKey type="ISBN"&gt;.
        /// </summary>
        [XmlElement("PrimaryKey")]
        public OutputDataCartOutputCartLineOutPrimaryKey[] PrimaryKey { get; set; }

        public string ProductTSN { get; set; }

        public string ProductBTKey { get; set; }

        public string ProductName { get; set; }

        public string Quantity { get; set; }

        /// <summary>
        /// The price the user pays.
        /// </summary>
        [XmlElement("ProductYourPrice")]
        public OutputDataCartOutputCartLineOutProductYourPrice[] ProductYourPrice { get; set; }
    }

    /// <summary>
    /// A product key and its type ("ISBN", ...).
    /// </summary>
    public class OutputDataCartOutputCartLineOutPrimaryKey
    {
        [XmlAttribute]
        public string type { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// The price of a cart line.
    /// </summary>
    public class OutputDataCartOutputCartLineOutProductYourPrice
    {
        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// The &lt;Totals&gt; of a cart.
    /// </summary>
    public class OutputDataCartOutputTotals
    {
        public string CartSubtotal { get; set; }

        public string CartTax { get; set; }

        public string CartPostage { get; set; }

        public string CartTotal { get; set; }
    }
}
