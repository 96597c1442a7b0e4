// Stand-in: NewBrowse.svc: NewBrowse.svc/Category/{storeId}/{categoryId}/{pageSize}/{page} lists the
// sub-categories of a category (the root 116 has every category, the others none);
// NewBrowse.svc/Category/{storeId}/{key}/BooksEx/{page} lists a page of a category's books
// (page size from the optional "pagesize" argument, 48 otherwise).
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Category browsing of the stand-in catalogue.
    /// </summary>
    public class StoreBrowseService : IStandInService
    {
        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            var parts = context.Request.Url.AbsolutePath.Split('/').Select(Uri.UnescapeDataString).ToList();
            int at = parts.FindIndex(p => p.Equals("NewBrowse.svc", StringComparison.OrdinalIgnoreCase));
            if (at < 0 || parts.Count < at + 5)
            {
                return false;
            }
            XElement reply;
            if (parts[at + 4] == "BooksEx")
            {
                int page = int.Parse(parts[at + 5]);
                int pageSize = int.Parse(context.Request.QueryString["pagesize"] ?? "48");
                var category = data.StoreCategories().FirstOrDefault(c => c.Value == parts[at + 3]);
                reply = new XElement("ArrayOfMiniBook", data.Books.Where(b => b.Category == category.Value)
                    .Skip(page * pageSize).Take(pageSize)
                    .Select(b => new XElement("MiniBook",
                        new XElement("Isbn", b.Isbn),
                        new XElement("QueryingCategoryId", category.Key),
                        new XElement("Price", b.Price.ToString(CultureInfo.CurrentCulture)),
                        new XElement("ListPrice", b.Price.ToString(CultureInfo.CurrentCulture)),
                        new XElement("Title", b.Title),
                        new XElement("Author", b.Author),
                        new XElement("BTKey", b.Isbn),
                        new XElement("Format", b.StoreFormat))));
            }
            else
            {
                var categories = parts[at + 3] == "116" ? data.StoreCategories() : data.StoreCategories().Take(0).ToList();
                reply = new XElement("ArrayOfCategory", categories.Select(c => new XElement("Category",
                    new XElement("Id", c.Key), new XElement("Title", c.Value), new XElement("PublisherKey", c.Value))));
            }
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", reply.ToString());
            return true;
        }
    }
}
