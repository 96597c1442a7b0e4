// Stand-in: GutenbergFreeBooks.svc/get?max-results=&start-index=&q=: the free books whose title or
// author hold the search text, as an Atom feed (start-index counts books from 1).
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Free-book search of the stand-in store.
    /// </summary>
    public class StoreFreeBookService : IStandInService
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace Dc = "http://purl.org/dc/terms";

        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            if (context.Request.Url.AbsolutePath.IndexOf("/GutenbergFreeBooks.svc/get", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }
            var q = context.Request.QueryString;
            var text = (q["q"] ?? "").ToLowerInvariant();
            int max = int.Parse(q["max-results"] ?? "10");
            int start = Math.Max(1, int.Parse(q["start-index"] ?? "1"));
            var feed = new XElement(Atom + "feed", data.Books
                .Where(b => b.IsFree && (b.Title + " " + b.Author).ToLowerInvariant().Contains(text))
                .Skip(start - 1).Take(max)
                .Select(b => new XElement(Atom + "entry",
                    new XElement(Atom + "id", b.Isbn),
                    new XElement(Atom + "title", b.Title),
                    new XElement(Atom + "downloadurl", FileHostService.BookUrl(data, b, b.Format == "XPS", false)),
                    new XElement(Atom + "coverimageurl", FileHostService.CoverUrl(data, b.Isbn)),
                    new XElement(Dc + "creator", b.Author),
                    new XElement(Dc + "description", b.Title + " by " + b.Author),
                    new XElement(Dc + "language", "en"),
                    new XElement(Dc + "publisher", b.Publisher),
                    new XElement(Dc + "subject", b.Category),
                    new XElement(Dc + "format", "application/epub+zip"))));
            StandInServer.Reply(context, 200, "application/atom+xml; charset=utf-8", feed.ToString());
            return true;
        }
    }
}
