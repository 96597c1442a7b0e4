/*
 * Defines the XML-serializable result objects passed to handlers when store requests finish. The
 * base class carries errors, a return code, an opaque state object and the XML reply, and each
 * derived class adds one typed payload: a cart display, a sign-in flag or a book. The category
 * result stands apart because it derives straight from EventArgs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.Serialization;
using TORVALIX.Data;
using TORVALIX.Store.Data;

namespace TORVALIX.Store.Services.Async {
    [XmlRoot(Namespace = "http://schemas.datacontract.org/2004/07/TORVALIX.Store", ElementName = "DralaLixRequestCompleteArgs")]
    [XmlType(Namespace="http://schemas.datacontract.org/2004/07/TORVALIX.Store", TypeName="DralaLixRequestCompleteArgs")]
    public class DralaLixRequestCompleteArgs : EventArgs
    {
        [XmlIgnore()]
        public object state { get; set; }

        public Errors Errors { get; set; }

        [XmlIgnore()]
        public XDocument Reply { get; set; }
        public string ReplyAsString 
        {
            get { return Reply != null ? Reply.ToString() : null; }
            set { if (value != null) Reply = XDocument.Parse(value); }
        }
        public int ReturnCode { get; set; }
    }

    public class DisplayCartRequestCompleteArgs : DralaLixRequestCompleteArgs
    {
        public CartDisplayOutput CartDisplayOutput { get; set; }
    }

    public class MakeApiRequestEventArgs : DralaLixRequestCompleteArgs
    {
        public bool IsSignedIn { get; set; }
    }

    public class BTLoadBookEventArgs : DralaLixRequestCompleteArgs
    {
        public TORVALIX.Data.Book Book { get; set; }
    }

    public class LoadCategoriesEventArgs : EventArgs
    {
        public Dictionary<Catalog, IEnumerable<TORVALIX.Data.Book>> Categories { get; set; }
    }
}
