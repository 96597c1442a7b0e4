// Stand-in: the ContentCafe product service, ContentCafe/ContentCafe.asmx/Single?userID=&password=
// &content=ProductBrief&key={isbn}: the brief of the catalogue book with that ISBN (title, author,
// ISBN, format, publisher) as a ContentCafe document; a key that matches no book gives no product.
using System;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Product briefs of the stand-in catalogue, in the ContentCafe namespace.
    /// </summary>
    public class ContentCafeService : IStandInService
    {
        private static readonly XNamespace Ns = "http://ContentCafe2.btol.com";

        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            if (!context.Request.Url.AbsolutePath.Equals("/ContentCafe/ContentCafe.asmx/Single", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            var q = context.Request.QueryString;
            if (q["content"] != "ProductBrief" || string.IsNullOrEmpty(q["key"]))
            {
                StandInServer.Reply(context, 400, "text/plain", "Only content=ProductBrief with a key is served");
                return true;
            }
            var book = data.FindBook(q["key"]);
            var item = new XElement(Ns + "RequestItem", new XElement(Ns + "RequestKey", q["key"]),
                book == null ? null : new XElement(Ns + "ProductItem", new XAttribute("ID", book.Isbn),
                    new XElement(Ns + "Author", book.Author),
                    new XElement(Ns + "Format", new XAttribute("code", book.Format), book.Format == "XPS" ? "XPS e-book" : "EPUB e-book"),
                    new XElement(Ns + "ISBN", book.Isbn),
                    new XElement(Ns + "Supplier", new XAttribute("code", book.Publisher), book.Publisher),
                    new XElement(Ns + "Title", book.Title)));
            var reply = new XElement(Ns + "ContentCafe", new XElement(Ns + "RequestItems", item));
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", new XDocument(reply).ToString());
            return true;
        }
    }
}
