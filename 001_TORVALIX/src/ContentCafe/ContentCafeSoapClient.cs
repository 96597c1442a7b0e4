namespace ContentCafe {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ContentCafeSoapClient : System.ServiceModel.ClientBase<ContentCafeSoap>, ContentCafeSoap {
        
        private BeginOperationDelegate onBeginXmlPostDelegate;
        
        private EndOperationDelegate onEndXmlPostDelegate;
        
        private System.Threading.SendOrPostCallback onXmlPostCompletedDelegate;
        
        private BeginOperationDelegate onBeginXmlStringDelegate;
        
        private EndOperationDelegate onEndXmlStringDelegate;
        
        private System.Threading.SendOrPostCallback onXmlStringCompletedDelegate;
        
        private BeginOperationDelegate onBeginXmlClassDelegate;
        
        private EndOperationDelegate onEndXmlClassDelegate;
        
        private System.Threading.SendOrPostCallback onXmlClassCompletedDelegate;
        
        private BeginOperationDelegate onBeginSingleDelegate;
        
        private EndOperationDelegate onEndSingleDelegate;
        
        private System.Threading.SendOrPostCallback onSingleCompletedDelegate;
        
        public event System.EventHandler<XmlPostCompletedEventArgs> XmlPostCompleted;
        
        public event System.EventHandler<XmlStringCompletedEventArgs> XmlStringCompleted;
        
        public event System.EventHandler<XmlClassCompletedEventArgs> XmlClassCompleted;
        
        public event System.EventHandler<SingleCompletedEventArgs> SingleCompleted;
        
        public ContentCafeSoapClient() {
        }
        
        public ContentCafeSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ContentCafeSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ContentCafeSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ContentCafeSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        XmlPostResponse ContentCafe.ContentCafeSoap.XmlPost(XmlPostRequest request) {
            return base.Channel.XmlPost(request);
        }
        
        public ContentCafeXML XmlPost() {
            XmlPostRequest inValue = new XmlPostRequest();
            XmlPostResponse retVal = ((ContentCafeSoap)(this)).XmlPost(inValue);
            return retVal.ContentCafe;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ContentCafe.ContentCafeSoap.BeginXmlPost(XmlPostRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginXmlPost(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginXmlPost(System.AsyncCallback callback, object asyncState) {
            XmlPostRequest inValue = new XmlPostRequest();
            return ((ContentCafeSoap)(this)).BeginXmlPost(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        XmlPostResponse ContentCafe.ContentCafeSoap.EndXmlPost(System.IAsyncResult result) {
            return base.Channel.EndXmlPost(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ContentCafeXML EndXmlPost(System.IAsyncResult result) {
            XmlPostResponse retVal = ((ContentCafeSoap)(this)).EndXmlPost(result);
            return retVal.ContentCafe;
        }
        
        private System.IAsyncResult OnBeginXmlPost(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginXmlPost(callback, asyncState);
        }
        
        private object[] OnEndXmlPost(System.IAsyncResult result) {
            ContentCafeXML retVal = this.EndXmlPost(result);
            return new object[] {
                    retVal};
        }
        
        private void OnXmlPostCompleted(object state) {
            if ((this.XmlPostCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.XmlPostCompleted(this, new XmlPostCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void XmlPostAsync() {
            this.XmlPostAsync(null);
        }
        
        public void XmlPostAsync(object userState) {
            if ((this.onBeginXmlPostDelegate == null)) {
                this.onBeginXmlPostDelegate = new BeginOperationDelegate(this.OnBeginXmlPost);
            }
            if ((this.onEndXmlPostDelegate == null)) {
                this.onEndXmlPostDelegate = new EndOperationDelegate(this.OnEndXmlPost);
            }
            if ((this.onXmlPostCompletedDelegate == null)) {
                this.onXmlPostCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnXmlPostCompleted);
            }
            base.InvokeAsync(this.onBeginXmlPostDelegate, null, this.onEndXmlPostDelegate, this.onXmlPostCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        XmlStringResponse ContentCafe.ContentCafeSoap.XmlString(XmlStringRequest request) {
            return base.Channel.XmlString(request);
        }
        
        public ContentCafeXML XmlString(string xmlRequest) {
            XmlStringRequest inValue = new XmlStringRequest();
            inValue.xmlRequest = xmlRequest;
            XmlStringResponse retVal = ((ContentCafeSoap)(this)).XmlString(inValue);
            return retVal.ContentCafe;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ContentCafe.ContentCafeSoap.BeginXmlString(XmlStringRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginXmlString(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginXmlString(string xmlRequest, System.AsyncCallback callback, object asyncState) {
            XmlStringRequest inValue = new XmlStringRequest();
            inValue.xmlRequest = xmlRequest;
            return ((ContentCafeSoap)(this)).BeginXmlString(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        XmlStringResponse ContentCafe.ContentCafeSoap.EndXmlString(System.IAsyncResult result) {
            return base.Channel.EndXmlString(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ContentCafeXML EndXmlString(System.IAsyncResult result) {
            XmlStringResponse retVal = ((ContentCafeSoap)(this)).EndXmlString(result);
            return retVal.ContentCafe;
        }
        
        private System.IAsyncResult OnBeginXmlString(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string xmlRequest = ((string)(inValues[0]));
            return this.BeginXmlString(xmlRequest, callback, asyncState);
        }
        
        private object[] OnEndXmlString(System.IAsyncResult result) {
            ContentCafeXML retVal = this.EndXmlString(result);
            return new object[] {
                    retVal};
        }
        
        private void OnXmlStringCompleted(object state) {
            if ((this.XmlStringCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.XmlStringCompleted(this, new XmlStringCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void XmlStringAsync(string xmlRequest) {
            this.XmlStringAsync(xmlRequest, null);
        }
        
        public void XmlStringAsync(string xmlRequest, object userState) {
            if ((this.onBeginXmlStringDelegate == null)) {
                this.onBeginXmlStringDelegate = new BeginOperationDelegate(this.OnBeginXmlString);
            }
            if ((this.onEndXmlStringDelegate == null)) {
                this.onEndXmlStringDelegate = new EndOperationDelegate(this.OnEndXmlString);
            }
            if ((this.onXmlStringCompletedDelegate == null)) {
                this.onXmlStringCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnXmlStringCompleted);
            }
            base.InvokeAsync(this.onBeginXmlStringDelegate, new object[] {
                        xmlRequest}, this.onEndXmlStringDelegate, this.onXmlStringCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        XmlClassResponse ContentCafe.ContentCafeSoap.XmlClass(XmlClassRequest request) {
            return base.Channel.XmlClass(request);
        }
        
        public void XmlClass(ref ContentCafeXML ContentCafe) {
            XmlClassRequest inValue = new XmlClassRequest();
            inValue.ContentCafe = ContentCafe;
            XmlClassResponse retVal = ((ContentCafeSoap)(this)).XmlClass(inValue);
            ContentCafe = retVal.ContentCafe;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ContentCafe.ContentCafeSoap.BeginXmlClass(XmlClassRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginXmlClass(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginXmlClass(ContentCafeXML ContentCafe, System.AsyncCallback callback, object asyncState) {
            XmlClassRequest inValue = new XmlClassRequest();
            inValue.ContentCafe = ContentCafe;
            return ((ContentCafeSoap)(this)).BeginXmlClass(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        XmlClassResponse ContentCafe.ContentCafeSoap.EndXmlClass(System.IAsyncResult result) {
            return base.Channel.EndXmlClass(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ContentCafeXML EndXmlClass(System.IAsyncResult result) {
            XmlClassResponse retVal = ((ContentCafeSoap)(this)).EndXmlClass(result);
            return retVal.ContentCafe;
        }
        
        private System.IAsyncResult OnBeginXmlClass(object[] inValues, System.AsyncCallback callback, object asyncState) {
            ContentCafeXML ContentCafe = ((ContentCafeXML)(inValues[0]));
            return this.BeginXmlClass(ContentCafe, callback, asyncState);
        }
        
        private object[] OnEndXmlClass(System.IAsyncResult result) {
            ContentCafeXML ContentCafe = this.EndXmlClass(result);
            return new object[] {
                    ContentCafe};
        }
        
        private void OnXmlClassCompleted(object state) {
            if ((this.XmlClassCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.XmlClassCompleted(this, new XmlClassCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void XmlClassAsync(ContentCafeXML ContentCafe) {
            this.XmlClassAsync(ContentCafe, null);
        }
        
        public void XmlClassAsync(ContentCafeXML ContentCafe, object userState) {
            if ((this.onBeginXmlClassDelegate == null)) {
                this.onBeginXmlClassDelegate = new BeginOperationDelegate(this.OnBeginXmlClass);
            }
            if ((this.onEndXmlClassDelegate == null)) {
                this.onEndXmlClassDelegate = new EndOperationDelegate(this.OnEndXmlClass);
            }
            if ((this.onXmlClassCompletedDelegate == null)) {
                this.onXmlClassCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnXmlClassCompleted);
            }
            base.InvokeAsync(this.onBeginXmlClassDelegate, new object[] {
                        ContentCafe}, this.onEndXmlClassDelegate, this.onXmlClassCompletedDelegate, userState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SingleResponse ContentCafe.ContentCafeSoap.Single(SingleRequest request) {
            return base.Channel.Single(request);
        }
        
        public ContentCafeXML Single(string userID, string password, string key, string content) {
            SingleRequest inValue = new SingleRequest();
            inValue.userID = userID;
            inValue.password = password;
            inValue.key = key;
            inValue.content = content;
            SingleResponse retVal = ((ContentCafeSoap)(this)).Single(inValue);
            return retVal.ContentCafe;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.IAsyncResult ContentCafe.ContentCafeSoap.BeginSingle(SingleRequest request, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSingle(request, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSingle(string userID, string password, string key, string content, System.AsyncCallback callback, object asyncState) {
            SingleRequest inValue = new SingleRequest();
            inValue.userID = userID;
            inValue.password = password;
            inValue.key = key;
            inValue.content = content;
            return ((ContentCafeSoap)(this)).BeginSingle(inValue, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SingleResponse ContentCafe.ContentCafeSoap.EndSingle(System.IAsyncResult result) {
            return base.Channel.EndSingle(result);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public ContentCafeXML EndSingle(System.IAsyncResult result) {
            SingleResponse retVal = ((ContentCafeSoap)(this)).EndSingle(result);
            return retVal.ContentCafe;
        }
        
        private System.IAsyncResult OnBeginSingle(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string userID = ((string)(inValues[0]));
            string password = ((string)(inValues[1]));
            string key = ((string)(inValues[2]));
            string content = ((string)(inValues[3]));
            return this.BeginSingle(userID, password, key, content, callback, asyncState);
        }
        
        private object[] OnEndSingle(System.IAsyncResult result) {
            ContentCafeXML retVal = this.EndSingle(result);
            return new object[] {
                    retVal};
        }
        
        private void OnSingleCompleted(object state) {
            if ((this.SingleCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SingleCompleted(this, new SingleCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SingleAsync(string userID, string password, string key, string content) {
            this.SingleAsync(userID, password, key, content, null);
        }
        
        public void SingleAsync(string userID, string password, string key, string content, object userState) {
            if ((this.onBeginSingleDelegate == null)) {
                this.onBeginSingleDelegate = new BeginOperationDelegate(this.OnBeginSingle);
            }
            if ((this.onEndSingleDelegate == null)) {
                this.onEndSingleDelegate = new EndOperationDelegate(this.OnEndSingle);
            }
            if ((this.onSingleCompletedDelegate == null)) {
                this.onSingleCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSingleCompleted);
            }
            base.InvokeAsync(this.onBeginSingleDelegate, new object[] {
                        userID,
                        password,
                        key,
                        content}, this.onEndSingleDelegate, this.onSingleCompletedDelegate, userState);
        }
    }
}
