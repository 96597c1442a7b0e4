// Stand-in: CatalogBrowse.svc/Catalog/{storeId}/{code} lists catalogs (WHATSNEW, FEATURED,
// COLLECTIONS), each pictured by its first book's cover; CatalogBrowse.svc/Catalog/{storeId}/{id}/Books/{page}
// lists a page of 12 books.
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Catalogs of the stand-in catalogue.
    /// </summary>
    public class StoreCatalogService : IStandInService
    {
        public const int PageSize = 12;

        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            var parts = context.Request.Url.AbsolutePath.Split('/').Select(Uri.UnescapeDataString).ToList();
            int at = parts.FindIndex(p => p.Equals("CatalogBrowse.svc", StringComparison.OrdinalIgnoreCase));
            if (at < 0 || parts.Count < at + 4)
            {
                return false;
            }
            XElement reply;
            if (parts.Count > at + 5 && parts[at + 4] == "Books")
            {
                int page = int.Parse(parts[at + 5]);
                reply = new XElement("ArrayOfBook", data.CatalogBooks(parts[at + 3]).Skip(page * PageSize).Take(PageSize).Select(data.BrowseBookElement));
            }
            else
            {
                reply = new XElement("ArrayOfCatalog", data.StoreCatalogs(parts[at + 3]).Select(c => new XElement("Catalog",
                    new XElement("CatalogId", c.Key), new XElement("Title", c.Value),
                    new XElement("Description", c.Value + ": " + data.CatalogBooks(c.Key).Count + " books"),
                    new XElement("ImageUrl", FileHostService.CoverUrl(data, data.CatalogBooks(c.Key).Select(b => b.Isbn).FirstOrDefault())))));
            }
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", reply.ToString());
            return true;
        }
    }
}
