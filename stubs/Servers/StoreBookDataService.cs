// Stand-in: BookData.svc/load/{storeId}/{isbn}: a book's details, serialized as the program's Book.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Book details of the stand-in catalogue.
    /// </summary>
    public class StoreBookDataService : IStandInService
    {
        private static readonly XNamespace Ns = "http://schemas.datacontract.org/2004/07/TORVALIX.Data";

        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            var path = context.Request.Url.AbsolutePath;
            int at = path.IndexOf("/BookData.svc/load/", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                return false;
            }
            var book = data.FindBook(path.Split('/').Last());
            if (book == null)
            {
                StandInServer.Reply(context, 404, "text/plain", "No such book");
                return true;
            }
            var xml = new XElement(Ns + "Book",
                new XElement(Ns + "Isbn", book.Isbn),
                new XElement(Ns + "Title", book.Title),
                new XElement(Ns + "Author", book.Author),
                new XElement(Ns + "Publisher", book.Publisher),
                new XElement(Ns + "Format", book.StoreFormat),
                new XElement(Ns + "Price", book.Price.ToString(CultureInfo.InvariantCulture)),
                new XElement(Ns + "Currency", data.StoreCurrency),
                new XElement(Ns + "ProductTSN", book.Isbn),
                new XElement(Ns + "IsMajorsLoaded", "true"),
                new XElement(Ns + "PreviewAvailable", book.IsFree ? "false" : "true"),
                new XElement(Ns + "Summary", book.Title + " by " + book.Author + " (" + book.Category + ")"));
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", xml.ToString());
            return true;
        }
    }
}
