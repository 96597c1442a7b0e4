namespace ContentCafe
{
    using System.ComponentModel;
    using System.ServiceModel;

    /// <summary>
    /// The request of XmlPost: it has no body.
    /// </summary>
    [MessageContract(WrapperName = "XmlPost", WrapperNamespace = ContentCafeNs.Value, IsWrapped = true)]
    public class XmlPostRequest
    {
    }

    /// <summary>
    /// The reply of XmlPost.
    /// </summary>
    [MessageContract(WrapperName = "XmlPostResponse", WrapperNamespace = ContentCafeNs.Value, IsWrapped = true)]
    public class XmlPostResponse
    {
        [MessageBodyMember(Namespace = ContentCafeNs.Value, Order = 0)]
        public ContentCafeXML ContentCafe;
    }

    /// <summary>
    /// The request of XmlString: a whole ContentCafe request as XML text.
    /// </summary>
    [MessageContract(WrapperName = "XmlString", WrapperNamespace = ContentCafeNs.Value, IsWrapped = true)]
    public class XmlStringRequest
    {
        [MessageBodyMember(Namespace = ContentCafeNs.Value, Order = 0)]
        public string xmlRequest;
    }

    /// <summary>
    /// The reply of XmlString.
    /// </summary>
    [MessageContract(WrapperName = "XmlStringResponse", WrapperNamespace = ContentCafeNs.Value, IsWrapped = true)]
    public class XmlStringResponse
    {
        [MessageBodyMember(Namespace = ContentCafeNs.Value, Order = 0)]
        public ContentCafeXML ContentCafe;
    }

    /// <summary>
    /// The request of XmlClass: a ContentCafe request object.
    /// </summary>
    [MessageContract(WrapperName = "XmlClass", WrapperNamespace = ContentCafeNs.Value, IsWrapped = true)]
    public class XmlClassRequest
    {
        [MessageBodyMember(Namespace = ContentCafeNs.Value, Order = 0)]
        public ContentCafeXML ContentCafe;
    }

    /// <summary>
    /// The reply of XmlClass.
    /// </summary>
    [MessageContract(WrapperName = "XmlClassResponse", WrapperNamespace = ContentCafeNs.Value, IsWrapped = true)]
    public class XmlClassResponse
    {
        [MessageBodyMember(Namespace = ContentCafeNs.Value, Order = 0)]
        public ContentCafeXML ContentCafe;
    }

    /// <summary>
    /// The request of Single: the account, one key (an ISBN) and the content asked for ("ProductDetail").
    /// </summary>
    [MessageContract(WrapperName = "Single", WrapperNamespace = ContentCafeNs.Value, IsWrapped = true)]
    public class SingleRequest
    {
        [MessageBodyMember(Namespace = ContentCafeNs.Value, Order = 0)]
        public string userID;

        [MessageBodyMember(Namespace = ContentCafeNs.Value, Order = 1)]
        public string password;

        [MessageBodyMember(Namespace = ContentCafeNs.Value, Order = 2)]
        public string key;

        [MessageBodyMember(Namespace = ContentCafeNs.Value, Order = 3)]
        public string content;
    }

    /// <summary>
    /// The reply of Single.
    /// </summary>
    [MessageContract(WrapperName = "SingleResponse", WrapperNamespace = ContentCafeNs.Value, IsWrapped = true)]
    public class SingleResponse
    {
        [MessageBodyMember(Namespace = ContentCafeNs.Value, Order = 0)]
        public ContentCafeXML ContentCafe;
    }

    /// <summary>
    /// The completion of an asynchronous call that returns a ContentCafeXML.
    /// </summary>
    public class ContentCafeCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        public ContentCafeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// The reply; throws the call's error when it failed or was cancelled.
        /// </summary>
        public ContentCafeXML Result
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return (ContentCafeXML)this.results[0];
            }
        }
    }

    public class XmlPostCompletedEventArgs : ContentCafeCompletedEventArgs
    {
        public XmlPostCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState)
        {
        }
    }

    public class XmlStringCompletedEventArgs : ContentCafeCompletedEventArgs
    {
        public XmlStringCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState)
        {
        }
    }

    public class XmlClassCompletedEventArgs : ContentCafeCompletedEventArgs
    {
        public XmlClassCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState)
        {
        }
    }

    public class SingleCompletedEventArgs : ContentCafeCompletedEventArgs
    {
        public SingleCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
            base(results, exception, cancelled, userState)
        {
        }
    }
}
