// Stand-in: Search.svc/{storeId}/{type}/{n}/{page}?query=...[&refine=FACET:value]: the books whose
// title, author or category hold every word of the query, kept to the type (FreeBook: free books;
// Physical/myAxisOnly: printed books; eBooksOnly: e-books), narrowed by a facet, paged (page from
// 1), with CATEGORY and AUTHOR facets counted over the matches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Search of the stand-in catalogue.
    /// </summary>
    public class StoreSearchService : IStandInService
    {
        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            var parts = context.Request.Url.AbsolutePath.Split('/').ToList();
            int at = parts.FindIndex(p => p.Equals("Search.svc", StringComparison.OrdinalIgnoreCase));
            if (at < 0 || parts.Count < at + 5)
            {
                return false;
            }
            string type = parts[at + 2];
            int pageSize = Math.Max(1, int.Parse(parts[at + 3]));
            int page = Math.Max(1, int.Parse(parts[at + 4]));
            var words = (context.Request.QueryString["query"] ?? "").ToLowerInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            var facets = new Dictionary<string, Func<StandInBook, string>> { { "CATEGORY", b => b.Category }, { "AUTHOR", b => b.Author } };
            var matches = data.Books.Where(b => words.All(w => (b.Title + " " + b.Author + " " + b.Category).ToLowerInvariant().Contains(w)));
            if (type == "FreeBook" || type == "myFreeBooksOnly")
                matches = matches.Where(b => b.IsFree);
            else if (type == "Physical" || type == "myAxisOnly")
                matches = matches.Where(b => !b.IsEBook);
            else if (type == "eBooksOnly")
                matches = matches.Where(b => b.IsEBook);
            var refine = context.Request.QueryString["refine"];
            if (!string.IsNullOrEmpty(refine) && refine.Contains(':'))
            {
                var facet = refine.Substring(0, refine.IndexOf(':'));
                var value = refine.Substring(refine.IndexOf(':') + 1);
                matches = facets.ContainsKey(facet) ? matches.Where(b => facets[facet](b) == value) : matches.Where(b => false);
            }
            var list = matches.ToList();

            var reply = new XElement("SearchResult",
                new XElement("TotalResults", list.Count),
                new XElement("CurrentPage", page),
                new XElement("TotalPages", (list.Count + pageSize - 1) / pageSize),
                new XElement("Books", list.Skip((page - 1) * pageSize).Take(pageSize).Select(data.BrowseBookElement)),
                new XElement("Facets", facets.Select(f => new XElement("Facet",
                    new XElement("FacetIndex", f.Key),
                    new XElement("Title", f.Key),
                    new XElement("Constraints", list.GroupBy(f.Value).Select(g => new XElement("Constraint",
                        new XElement("FacetIndex", f.Key), new XElement("Value", g.Key), new XElement("Title", g.Key), new XElement("Count", g.Count()),
                        refine == f.Key + ":" + g.Key ? new XElement("selected", "true") : null)))))));
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", reply.ToString());
            return true;
        }
    }
}
