#pragma warning disable 1591
using System;
using System.ComponentModel;
using System.Xml.Serialization;

// Messages of the ElveVioService proxy. The service's WSDL is not in the repository, so the
// messages carry only what the proxy's own types show: the requests wrap the order types and
// the list answers hold the item arrays that ElveVioService includes.
namespace Midezo.Core {

    /// <summary>Kind of identifier in ContentIdentifier.</summary>
    [XmlType(Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public enum ContentIdentifierTypes {
        /// <summary>An ISBN.</summary>
        ISBN
    }

    /// <summary>DRM that protects a content item.</summary>
    [XmlType(Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public enum drmqualifiers {
        /// <summary>Not protected.</summary>
        none
    }

    /// <summary>TokenExchangeResponse message.</summary>
    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class TokenExchangeResponse {
    }

    /// <summary>PurchaseOrder message.</summary>
    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class PurchaseOrder {
        /// <summary>The order.</summary>
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PurchaseOrderType Order { get; set; }
    }

    /// <summary>PurchaseOrderResponse message.</summary>
    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class PurchaseOrderResponse {
    }

    /// <summary>ListContentMetadata message.</summary>
    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class ListContentMetadata {
        /// <summary>The identifiers asked for.</summary>
        [XmlElement("ContentIdentifier", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] ContentIdentifiers { get; set; }
    }

    /// <summary>ListContentMetadataResponse message.</summary>
    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class ListContentMetadataResponse {
        /// <summary>The items.</summary>
        [XmlElement("ContentMetadataItem", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ContentMetadataItem[] Items { get; set; }
    }

    /// <summary>SampleRequest message.</summary>
    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class SampleRequest {
        /// <summary>The sample order.</summary>
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SampleOrderType SampleOrder { get; set; }
    }

    /// <summary>SampleRequestResponse message.</summary>
    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class SampleRequestResponse {
    }

    /// <summary>IsEntitledToLicense message.</summary>
    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class IsEntitledToLicense {
        /// <summary>The content asked about.</summary>
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public UserContentItem Content { get; set; }
    }

    /// <summary>IsEntitledToLicenseResponse message.</summary>
    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class IsEntitledToLicenseResponse {
    }

    /// <summary>ListUserContent message.</summary>
    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class ListUserContent {
        /// <summary>The user's token.</summary>
        [XmlElement(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string vtoken { get; set; }
    }

    /// <summary>ListUserContentResponse message.</summary>
    [Serializable]
    [XmlType(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class ListUserContentResponse {
        /// <summary>The items.</summary>
        [XmlElement("UserContentItem", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public UserContentItem[] Items { get; set; }
    }

    /// <summary>Handles the end of TokenExchangeAsync.</summary>
    public delegate void TokenExchangeCompletedEventHandler(object sender, TokenExchangeCompletedEventArgs e);

    /// <summary>Result of TokenExchangeAsync.</summary>
    public partial class TokenExchangeCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal TokenExchangeCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>The answer.</summary>
        public TokenExchangeResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((TokenExchangeResponse)(this.results[0]));
            }
        }
    }

    /// <summary>Handles the end of PurchaseOrderAsync.</summary>
    public delegate void PurchaseOrderCompletedEventHandler(object sender, PurchaseOrderCompletedEventArgs e);

    /// <summary>Result of PurchaseOrderAsync.</summary>
    public partial class PurchaseOrderCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal PurchaseOrderCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>The answer.</summary>
        public PurchaseOrderResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((PurchaseOrderResponse)(this.results[0]));
            }
        }
    }

    /// <summary>Handles the end of ListContentMetadataAsync.</summary>
    public delegate void ListContentMetadataCompletedEventHandler(object sender, ListContentMetadataCompletedEventArgs e);

    /// <summary>Result of ListContentMetadataAsync.</summary>
    public partial class ListContentMetadataCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal ListContentMetadataCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>The answer.</summary>
        public ListContentMetadataResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ListContentMetadataResponse)(this.results[0]));
            }
        }
    }

    /// <summary>Handles the end of SampleRequestAsync.</summary>
    public delegate void SampleRequestCompletedEventHandler(object sender, SampleRequestCompletedEventArgs e);

    /// <summary>Result of SampleRequestAsync.</summary>
    public partial class SampleRequestCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal SampleRequestCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>The answer.</summary>
        public SampleRequestResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((SampleRequestResponse)(this.results[0]));
            }
        }
    }

    /// <summary>Handles the end of IsEntitledToLicenseAsync.</summary>
    public delegate void IsEntitledToLicenseCompletedEventHandler(object sender, IsEntitledToLicenseCompletedEventArgs e);

    /// <summary>Result of IsEntitledToLicenseAsync.</summary>
    public partial class IsEntitledToLicenseCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal IsEntitledToLicenseCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>The answer.</summary>
        public IsEntitledToLicenseResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((IsEntitledToLicenseResponse)(this.results[0]));
            }
        }
    }

    /// <summary>Handles the end of ListUserContentAsync.</summary>
    public delegate void ListUserContentCompletedEventHandler(object sender, ListUserContentCompletedEventArgs e);

    /// <summary>Result of ListUserContentAsync.</summary>
    public partial class ListUserContentCompletedEventArgs : AsyncCompletedEventArgs {
        private readonly object[] results;

        internal ListUserContentCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <summary>The answer.</summary>
        public ListUserContentResponse Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((ListUserContentResponse)(this.results[0]));
            }
        }
    }
}
