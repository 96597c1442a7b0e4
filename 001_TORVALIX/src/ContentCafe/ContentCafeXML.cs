namespace ContentCafe
{
    using System.Xml.Serialization;
    using TORVALIX.Store.Services;

    /// <summary>
    /// The &lt;ContentCafe&gt; document: the request items, each with the product items found for its key.
    /// </summary>
    [XmlType(Namespace = ContentCafeNs.Value)]
    [XmlRoot("ContentCafe", Namespace = ContentCafeNs.Value)]
    public class ContentCafeXML
    {
        public RequestItems RequestItems { get; set; }
    }

    /// <summary>
    /// The &lt;RequestItems&gt; of a ContentCafe document.
    /// </summary>
    [XmlType(Namespace = ContentCafeNs.Value)]
    public class RequestItems
    {
        [XmlElement("RequestItem")]
        public RequestItem[] RequestItem { get; set; }
    }

    /// <summary>
    /// One requested key and the product items (formats) found for it.
    /// </summary>
    [XmlType(Namespace = ContentCafeNs.Value)]
    public class RequestItem
    {
        [XmlElement("ProductItem")]
        public ProductItem[] ProductItems { get; set; }
    }

    /// <summary>
    /// The details of one product (one format of a title). Coded values carry their code in
    /// Code and their text in Value.
    /// </summary>
    [XmlType(Namespace = ContentCafeNs.Value)]
    public class ProductItem
    {
        [XmlAttribute]
        public string ID { get; set; }
        public string Active { get; set; }
        public string Author { get; set; }
        public string BTKey { get; set; }
        public string CPSIA_Warning { get; set; }
        public string Created { get; set; }
        public string Depth { get; set; }
        public string Dewey { get; set; }
        public string DiscountKey { get; set; }
        public string Edition { get; set; }
        public CodedElement EFormat { get; set; }
        public CodedElement ESupplier { get; set; }
        public CodedElement Format { get; set; }
        public string Height { get; set; }
        public string ISBN { get; set; }
        public string ISSN { get; set; }
        public CodedElement Language { get; set; }
        public string LCCN { get; set; }
        public string LCClass { get; set; }
        public string LexileCode { get; set; }
        public string ListPrice { get; set; }
        public string Pagination { get; set; }
        public CodedElement Product { get; set; }
        public string PubDate { get; set; }
        public CodedElement RatingGradeLevel { get; set; }
        public CodedElement Report { get; set; }
        public string Returnable { get; set; }
        public string Series { get; set; }
        public CodedElement Source { get; set; }
        public CodedElement Supplier { get; set; }
        public CodedElement Title { get; set; }
        public string UPC { get; set; }
        public string Updated { get; set; }
        public string Volume { get; set; }
        public string Weight { get; set; }
        public string Width { get; set; }

        [XmlElement("Attribute")]
        public string[] Attribute { get; set; }

        [XmlElement("GeneralSubject")]
        public string[] GeneralSubject { get; set; }

        [XmlElement("LibrarySubject")]
        public string[] LibrarySubject { get; set; }

        [XmlElement("ReviewCode")]
        public string[] ReviewCode { get; set; }

        /// <summary>
        /// The physical formats the title is also sold in.
        /// </summary>
        [XmlArrayItem("PhysicalFormat")]
        public CodedElement[] PhysicalFormats { get; set; }
    }
}
