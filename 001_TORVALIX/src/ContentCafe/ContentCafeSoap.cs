namespace ContentCafe
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// The ContentCafe SOAP service contract (ContentCafe.asmx): XmlPost, XmlString, XmlClass and
    /// Single, each synchronous and as a Begin/End pair.
    /// </summary>
    [ServiceContract(Namespace = ContentCafeNs.Value, ConfigurationName = "ContentCafe.ContentCafeSoap")]
    public interface ContentCafeSoap
    {
        [OperationContract(Action = ContentCafeNs.Value + "/XmlPost", ReplyAction = "*")]
        [XmlSerializerFormat]
        XmlPostResponse XmlPost(XmlPostRequest request);

        [OperationContract(AsyncPattern = true, Action = ContentCafeNs.Value + "/XmlPost", ReplyAction = "*")]
        [XmlSerializerFormat]
        IAsyncResult BeginXmlPost(XmlPostRequest request, AsyncCallback callback, object asyncState);

        XmlPostResponse EndXmlPost(IAsyncResult result);

        [OperationContract(Action = ContentCafeNs.Value + "/XmlString", ReplyAction = "*")]
        [XmlSerializerFormat]
        XmlStringResponse XmlString(XmlStringRequest request);

        [OperationContract(AsyncPattern = true, Action = ContentCafeNs.Value + "/XmlString", ReplyAction = "*")]
        [XmlSerializerFormat]
        IAsyncResult BeginXmlString(XmlStringRequest request, AsyncCallback callback, object asyncState);

        XmlStringResponse EndXmlString(IAsyncResult result);

        [OperationContract(Action = ContentCafeNs.Value + "/XmlClass", ReplyAction = "*")]
        [XmlSerializerFormat]
        XmlClassResponse XmlClass(XmlClassRequest request);

        [OperationContract(AsyncPattern = true, Action = ContentCafeNs.Value + "/XmlClass", ReplyAction = "*")]
        [XmlSerializerFormat]
        IAsyncResult BeginXmlClass(XmlClassRequest request, AsyncCallback callback, object asyncState);

        XmlClassResponse EndXmlClass(IAsyncResult result);

        [OperationContract(Action = ContentCafeNs.Value + "/Single", ReplyAction = "*")]
        [XmlSerializerFormat]
        SingleResponse Single(SingleRequest request);

        [OperationContract(AsyncPattern = true, Action = ContentCafeNs.Value + "/Single", ReplyAction = "*")]
        [XmlSerializerFormat]
        IAsyncResult BeginSingle(SingleRequest request, AsyncCallback callback, object asyncState);

        SingleResponse EndSingle(IAsyncResult result);
    }

    /// <summary>
    /// The XML namespace of the ContentCafe service.
    /// </summary>
    internal static class ContentCafeNs
    {
        public const string Value = "http://ContentCafe2.btol.com";
    }
}
