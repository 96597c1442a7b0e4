namespace TORVALIX.Data
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// This class represents shelf for book
    /// </summary>
    [Serializable, XmlRootAttribute("Shelf")]
    public class Shelf
    {
        /// <summary>
        /// This property gets or sets the name
        /// </summary>
        public string Name { get; set; }
    }
}
