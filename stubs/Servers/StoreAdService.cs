// Stand-in: AdAccess.svc/getads/{storeId}: one ad per category, pointing at that category's catalog
// (CAT-name, as the FEATURED catalogs list it).
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Ads of the stand-in store.
    /// </summary>
    public class StoreAdService : IStandInService
    {
        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            if (context.Request.Url.AbsolutePath.IndexOf("/AdAccess.svc/getads", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }
            var reply = new XElement("ArrayOfAd", data.StoreCategories().Select(c => new XElement("Ad",
                new XElement("Name", "ad-" + c.Key),
                new XElement("Title", c.Value),
                new XElement("Description", data.Books.Count(b => b.Category == c.Value) + " books in " + c.Value),
                new XElement("TargetType", "Category"),
                new XElement("TargetValue", "CAT-" + c.Value))));
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", reply.ToString());
            return true;
        }
    }
}
