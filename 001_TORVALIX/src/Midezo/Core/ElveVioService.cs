#pragma warning disable 1591
namespace Midezo.Core {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ElveVioServiceSoap11Binding", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ContentMetadataItem[]))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(UserContentItem[]))]
    public partial class ElveVioService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback TokenExchangeOperationCompleted;
        
        private System.Threading.SendOrPostCallback PurchaseOrderOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListContentMetadataOperationCompleted;
        
        private System.Threading.SendOrPostCallback SampleRequestOperationCompleted;
        
        private System.Threading.SendOrPostCallback IsEntitledToLicenseOperationCompleted;
        
        private System.Threading.SendOrPostCallback ListUserContentOperationCompleted;
    
        /// <remarks/>
        public ElveVioService() {
            this.Url = "http://uat-gateway.example:8280/services/ElveVioService.ElveVioServiceHttpS" +
                "oap11Endpoint";
        }
        
        /// <remarks/>
        public event TokenExchangeCompletedEventHandler TokenExchangeCompleted;
        
        /// <remarks/>
        public event PurchaseOrderCompletedEventHandler PurchaseOrderCompleted;
        
        /// <remarks/>
        public event ListContentMetadataCompletedEventHandler ListContentMetadataCompleted;
        
        /// <remarks/>
        public event SampleRequestCompletedEventHandler SampleRequestCompleted;
        
        /// <remarks/>
        public event IsEntitledToLicenseCompletedEventHandler IsEntitledToLicenseCompleted;
        
        /// <remarks/>
        public event ListUserContentCompletedEventHandler ListUserContentCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.briritra.com/ElveVio/2010-02-10/TokenExchange", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("TokenExchangeResponse", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
        public TokenExchangeResponse TokenExchange([System.Xml.Serialization.XmlElementAttribute("TokenExchange", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")] TokenExchange TokenExchange1) {
            object[] results = this.Invoke("TokenExchange", new object[] {
                        TokenExchange1});
            return ((TokenExchangeResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTokenExchange(TokenExchange TokenExchange1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TokenExchange", new object[] {
                        TokenExchange1}, callback, asyncState);
        }
        
        /// <remarks/>
        public TokenExchangeResponse EndTokenExchange(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((TokenExchangeResponse)(results[0]));
        }
        
        /// <remarks/>
        public void TokenExchangeAsync(TokenExchange TokenExchange1) {
            this.TokenExchangeAsync(TokenExchange1, null);
        }
        
        /// <remarks/>
        public void TokenExchangeAsync(TokenExchange TokenExchange1, object userState) {
            if ((this.TokenExchangeOperationCompleted == null)) {
                this.TokenExchangeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTokenExchangeOperationCompleted);
            }
            this.InvokeAsync("TokenExchange", new object[] {
                        TokenExchange1}, this.TokenExchangeOperationCompleted, userState);
        }
        
        private void OnTokenExchangeOperationCompleted(object arg) {
            if ((this.TokenExchangeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.TokenExchangeCompleted(this, new TokenExchangeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.briritra.com/ElveVio/2010-02-10/PurchaseOrder", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("PurchaseOrderResponse", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
        public PurchaseOrderResponse PurchaseOrder([System.Xml.Serialization.XmlElementAttribute("PurchaseOrder", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")] PurchaseOrder PurchaseOrder1) {
            object[] results = this.Invoke("PurchaseOrder", new object[] {
                        PurchaseOrder1});
            return ((PurchaseOrderResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginPurchaseOrder(PurchaseOrder PurchaseOrder1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("PurchaseOrder", new object[] {
                        PurchaseOrder1}, callback, asyncState);
        }
        
        /// <remarks/>
        public PurchaseOrderResponse EndPurchaseOrder(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((PurchaseOrderResponse)(results[0]));
        }
        
        /// <remarks/>
        public void PurchaseOrderAsync(PurchaseOrder PurchaseOrder1) {
            this.PurchaseOrderAsync(PurchaseOrder1, null);
        }
        
        /// <remarks/>
        public void PurchaseOrderAsync(PurchaseOrder PurchaseOrder1, object userState) {
            if ((this.PurchaseOrderOperationCompleted == null)) {
                this.PurchaseOrderOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPurchaseOrderOperationCompleted);
            }
            this.InvokeAsync("PurchaseOrder", new object[] {
                        PurchaseOrder1}, this.PurchaseOrderOperationCompleted, userState);
        }
        
        private void OnPurchaseOrderOperationCompleted(object arg) {
            if ((this.PurchaseOrderCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PurchaseOrderCompleted(this, new PurchaseOrderCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.briritra.com/ElveVio/2010-02-10/ListContentMetadata", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("ListContentMetadataResponse", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
        public ListContentMetadataResponse ListContentMetadata([System.Xml.Serialization.XmlElementAttribute("ListContentMetadata", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")] ListContentMetadata ListContentMetadata1) {
            object[] results = this.Invoke("ListContentMetadata", new object[] {
                        ListContentMetadata1});
            return ((ListContentMetadataResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginListContentMetadata(ListContentMetadata ListContentMetadata1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ListContentMetadata", new object[] {
                        ListContentMetadata1}, callback, asyncState);
        }
        
        /// <remarks/>
        public ListContentMetadataResponse EndListContentMetadata(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ListContentMetadataResponse)(results[0]));
        }
        
        /// <remarks/>
        public void ListContentMetadataAsync(ListContentMetadata ListContentMetadata1) {
            this.ListContentMetadataAsync(ListContentMetadata1, null);
        }
        
        /// <remarks/>
        public void ListContentMetadataAsync(ListContentMetadata ListContentMetadata1, object userState) {
            if ((this.ListContentMetadataOperationCompleted == null)) {
                this.ListContentMetadataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListContentMetadataOperationCompleted);
            }
            this.InvokeAsync("ListContentMetadata", new object[] {
                        ListContentMetadata1}, this.ListContentMetadataOperationCompleted, userState);
        }
        
        private void OnListContentMetadataOperationCompleted(object arg) {
            if ((this.ListContentMetadataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListContentMetadataCompleted(this, new ListContentMetadataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.briritra.com/ElveVio/2010-02-10/SampleRequest", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("SampleRequestResponse", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
        public SampleRequestResponse SampleRequest([System.Xml.Serialization.XmlElementAttribute("SampleRequest", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")] SampleRequest SampleRequest1) {
            object[] results = this.Invoke("SampleRequest", new object[] {
                        SampleRequest1});
            return ((SampleRequestResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSampleRequest(SampleRequest SampleRequest1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SampleRequest", new object[] {
                        SampleRequest1}, callback, asyncState);
        }
        
        /// <remarks/>
        public SampleRequestResponse EndSampleRequest(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SampleRequestResponse)(results[0]));
        }
        
        /// <remarks/>
        public void SampleRequestAsync(SampleRequest SampleRequest1) {
            this.SampleRequestAsync(SampleRequest1, null);
        }
        
        /// <remarks/>
        public void SampleRequestAsync(SampleRequest SampleRequest1, object userState) {
            if ((this.SampleRequestOperationCompleted == null)) {
                this.SampleRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSampleRequestOperationCompleted);
            }
            this.InvokeAsync("SampleRequest", new object[] {
                        SampleRequest1}, this.SampleRequestOperationCompleted, userState);
        }
        
        private void OnSampleRequestOperationCompleted(object arg) {
            if ((this.SampleRequestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SampleRequestCompleted(this, new SampleRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.briritra.com/ElveVio/2010-02-10/IsEntitledToLicense", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("IsEntitledToLicenseResponse", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
        public IsEntitledToLicenseResponse IsEntitledToLicense([System.Xml.Serialization.XmlElementAttribute("IsEntitledToLicense", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")] IsEntitledToLicense IsEntitledToLicense1) {
            object[] results = this.Invoke("IsEntitledToLicense", new object[] {
                        IsEntitledToLicense1});
            return ((IsEntitledToLicenseResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginIsEntitledToLicense(IsEntitledToLicense IsEntitledToLicense1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("IsEntitledToLicense", new object[] {
                        IsEntitledToLicense1}, callback, asyncState);
        }
        
        /// <remarks/>
        public IsEntitledToLicenseResponse EndIsEntitledToLicense(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((IsEntitledToLicenseResponse)(results[0]));
        }
        
        /// <remarks/>
        public void IsEntitledToLicenseAsync(IsEntitledToLicense IsEntitledToLicense1) {
            this.IsEntitledToLicenseAsync(IsEntitledToLicense1, null);
        }
        
        /// <remarks/>
        public void IsEntitledToLicenseAsync(IsEntitledToLicense IsEntitledToLicense1, object userState) {
            if ((this.IsEntitledToLicenseOperationCompleted == null)) {
                this.IsEntitledToLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnIsEntitledToLicenseOperationCompleted);
            }
            this.InvokeAsync("IsEntitledToLicense", new object[] {
                        IsEntitledToLicense1}, this.IsEntitledToLicenseOperationCompleted, userState);
        }
        
        private void OnIsEntitledToLicenseOperationCompleted(object arg) {
            if ((this.IsEntitledToLicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.IsEntitledToLicenseCompleted(this, new IsEntitledToLicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://webservices.briritra.com/ElveVio/2010-02-10/ListUserContent", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("ListUserContentResponse", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
        public ListUserContentResponse ListUserContent([System.Xml.Serialization.XmlElementAttribute("ListUserContent", Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")] ListUserContent ListUserContent1) {
            object[] results = this.Invoke("ListUserContent", new object[] {
                        ListUserContent1});
            return ((ListUserContentResponse)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginListUserContent(ListUserContent ListUserContent1, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ListUserContent", new object[] {
                        ListUserContent1}, callback, asyncState);
        }
        
        /// <remarks/>
        public ListUserContentResponse EndListUserContent(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ListUserContentResponse)(results[0]));
        }
        
        /// <remarks/>
        public void ListUserContentAsync(ListUserContent ListUserContent1) {
            this.ListUserContentAsync(ListUserContent1, null);
        }
        
        /// <remarks/>
        public void ListUserContentAsync(ListUserContent ListUserContent1, object userState) {
            if ((this.ListUserContentOperationCompleted == null)) {
                this.ListUserContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnListUserContentOperationCompleted);
            }
            this.InvokeAsync("ListUserContent", new object[] {
                        ListUserContent1}, this.ListUserContentOperationCompleted, userState);
        }
        
        private void OnListUserContentOperationCompleted(object arg) {
            if ((this.ListUserContentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ListUserContentCompleted(this, new ListUserContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class TokenExchange {
        
        private string ptokenField;
        
        private int vaidField;
        
        private string deviceidField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ptoken {
            get {
                return this.ptokenField;
            }
            set {
                this.ptokenField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int vaid {
            get {
                return this.vaidField;
            }
            set {
                this.vaidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string deviceid {
            get {
                return this.deviceidField;
            }
            set {
                this.deviceidField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class UserContentItem {
        
        private string contentIdentifierField;
        
        private ContentIdentifierTypes contentIdentifierTypeField;
        
        private drmqualifiers dRMQualifierField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ContentIdentifier {
            get {
                return this.contentIdentifierField;
            }
            set {
                this.contentIdentifierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ContentIdentifierTypes ContentIdentifierType {
            get {
                return this.contentIdentifierTypeField;
            }
            set {
                this.contentIdentifierTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public drmqualifiers DRMQualifier {
            get {
                return this.dRMQualifierField;
            }
            set {
                this.dRMQualifierField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class SampleOrderType {
        
        private OrderItemType orderItemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public OrderItemType OrderItem {
            get {
                return this.orderItemField;
            }
            set {
                this.orderItemField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class OrderItemType {
        
        private string userkeyField;
        
        private ContentIdentifierTypes contentIdentifierTypeField;
        
        private string contentidentifierField;
        
        private string formatField;
        
        private int quantityField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string userkey {
            get {
                return this.userkeyField;
            }
            set {
                this.userkeyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ContentIdentifierTypes ContentIdentifierType {
            get {
                return this.contentIdentifierTypeField;
            }
            set {
                this.contentIdentifierTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string contentidentifier {
            get {
                return this.contentidentifierField;
            }
            set {
                this.contentidentifierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string format {
            get {
                return this.formatField;
            }
            set {
                this.formatField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int quantity {
            get {
                return this.quantityField;
            }
            set {
                this.quantityField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class ContentMetadataItem {
        
        private string contentIdentifierField;
        
        private ContentIdentifierTypes contentIdentifierTypeField;
        
        private string titleField;
        
        private string authorField;
        
        private string descriptionField;
        
        private drmqualifiers dRMQualifierField;
        
        private string coverURLField;
        
        private string contentURLField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ContentIdentifier {
            get {
                return this.contentIdentifierField;
            }
            set {
                this.contentIdentifierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ContentIdentifierTypes ContentIdentifierType {
            get {
                return this.contentIdentifierTypeField;
            }
            set {
                this.contentIdentifierTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Author {
            get {
                return this.authorField;
            }
            set {
                this.authorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public drmqualifiers DRMQualifier {
            get {
                return this.dRMQualifierField;
            }
            set {
                this.dRMQualifierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")]
        public string CoverURL {
            get {
                return this.coverURLField;
            }
            set {
                this.coverURLField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="anyURI")]
        public string ContentURL {
            get {
                return this.contentURLField;
            }
            set {
                this.contentURLField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://webservices.briritra.com/ElveVio/2010-02-10")]
    public partial class PurchaseOrderType {
        
        private string orderidField;
        
        private string kididField;
        
        private string teacheridField;
        
        private OrderItemType[] orderItemField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string orderid {
            get {
                return this.orderidField;
            }
            set {
                this.orderidField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string kidid {
            get {
                return this.kididField;
            }
            set {
                this.kididField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string teacherid {
            get {
                return this.teacheridField;
            }
            set {
                this.teacheridField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("OrderItem", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public OrderItemType[] OrderItem {
            get {
                return this.orderItemField;
            }
            set {
                this.orderItemField = value;
            }
        }
    }
}
