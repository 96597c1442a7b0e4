/*
 * Holds a Code and Value string pair for XML serialization. The attributes place it in the
 * TORVALIX.Data data-contract namespace, mark its type as anonymous and let it be a root element
 * named ProductAttribute. Both properties wrap private fields.
 */
namespace TORVALIX.Data {
    using System.Xml.Serialization;
    
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.datacontract.org/2004/07/TORVALIX.Data")]
    [System.Xml.Serialization.XmlRootAttribute("ProductAttribute", Namespace="http://schemas.datacontract.org/2004/07/TORVALIX.Data")]
    public partial class ProductAttribute {
        
        private string codeField;
        
        private string valueField;
        
        public string Code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}
