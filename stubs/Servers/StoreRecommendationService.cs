// Stand-in: RecommendationEngine.svc/all?isbns=a,b: the books that share an author or a category
// with the given ones, the given ones left out.
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Recommendations of the stand-in store.
    /// </summary>
    public class StoreRecommendationService : IStandInService
    {
        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            if (context.Request.Url.AbsolutePath.IndexOf("/RecommendationEngine.svc/all", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }
            var isbns = (context.Request.QueryString["isbns"] ?? "").Split(',');
            var owned = data.Books.Where(b => isbns.Contains(b.Isbn)).ToList();
            var reply = new XElement("ArrayOfBook", data.Books
                .Where(b => !isbns.Contains(b.Isbn) && owned.Any(o => o.Author == b.Author || o.Category == b.Category))
                .Select(data.BrowseBookElement));
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", reply.ToString());
            return true;
        }
    }
}
