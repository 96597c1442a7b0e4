// Stand-in: the library actions of the BookVault SOAP service (namespace http://tempuri.org/):
// GetUserBooks, GetLoanerHistory, DeleteBook, RestoreBook, RequestClientDownloadWithTokenEx.
// Login and ForgetPin are the account service's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Answers the vault's book calls from the signed-in account's owned books and loans.
    /// </summary>
    public class BookVaultLibraryService : IStandInService
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = "http://tempuri.org/";
        private static readonly string[] Actions = { "GetUserBooks", "GetLoanerHistory", "DeleteBook", "RestoreBook", "RequestClientDownloadWithTokenEx" };

        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');
            if (context.Request.HttpMethod != "POST" || !Actions.Any(a => action == Ns.NamespaceName + a))
            {
                return false;
            }
            var call = XDocument.Parse(StandInServer.ReadBody(context)).Descendants(Soap + "Body").Elements().First();
            string name = call.Name.LocalName;
            XElement result;
            lock (data)
            {
                var account = data.AccountOf(Value(call, "token"));
                if (account == null)
                {
                    result = Result(name, 203, "Invalid token");
                }
                else if (name == "GetUserBooks")
                {
                    result = Result(name, 300, null, Records(account, data, true));
                }
                else if (name == "GetLoanerHistory")
                {
                    result = Result(name, 300, null, Records(account, data, false));
                }
                else if (name == "RequestClientDownloadWithTokenEx")
                {
                    result = Download(call, account, data);
                }
                else
                {
                    result = DeleteOrRestore(name, Value(call, "isbn"), account, data);
                }
            }
            var envelope = new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Ns + (name + "Response"), result)));
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", envelope.ToString(SaveOptions.DisableFormatting));
            return true;
        }

        private static string Value(XElement call, string name)
        {
            var element = call.Element(Ns + name);
            return element == null ? null : element.Value;
        }

        private static XElement Result(string action, int code, string message, params object[] content)
        {
            return new XElement(Ns + (action + "Result"), new XElement(Ns + "ReturnCode", code),
                message == null ? null : new XElement(Ns + "Message", message), content);
        }

        /// <summary>
        /// The owned books (SAL) and loans (LND) of the account; with all set, deleted books too
        /// (record state 2), else the loans only.
        /// </summary>
        private static XElement Records(StandInAccount account, StandInData data, bool all)
        {
            var loans = data.LoansOf(account.Username);
            var items = new List<XElement>();
            if (all)
            {
                items.AddRange(account.OwnedIsbns.Select(isbn => Record("BookOwnershipInfoEx", isbn, "SAL", null,
                    data.DeletedFromVault.Contains(account.Username + "/" + isbn) ? 2 : 1)));
            }
            items.AddRange(loans.Select(loan => Record(all ? "BookOwnershipInfoEx" : "BookOwnershipInfo", loan.Key, "LND", loan.Value,
                data.DeletedFromVault.Contains(account.Username + "/" + loan.Key) ? 2 : 1)));
            return new XElement(Ns + "Contents", items);
        }

        private static XElement Record(string type, string isbn, string transaction, DateTime? expires, int status)
        {
            return new XElement(Ns + type,
                new XElement(Ns + "ISBN", isbn),
                new XElement(Ns + "ProductId", isbn),
                new XElement(Ns + "ProductTypeId", 1),
                new XElement(Ns + "TransactionType", transaction),
                expires.HasValue ? new XElement(Ns + "ExpirationDate", XmlDate(expires.Value)) : null,
                new XElement(Ns + "RecordStatusId", status));
        }

        private static string XmlDate(DateTime date)
        {
            return System.Xml.XmlConvert.ToString(date, System.Xml.XmlDateTimeSerializationMode.Utc);
        }

        private static bool Holds(StandInAccount account, StandInData data, string isbn)
        {
            return account.OwnedIsbns.Contains(isbn) || data.LoansOf(account.Username).ContainsKey(isbn);
        }

        /// <summary>
        /// 100 when done, 110 when the account does not hold the book.
        /// </summary>
        private static XElement DeleteOrRestore(string action, string isbn, StandInAccount account, StandInData data)
        {
            if (isbn == null || !Holds(account, data, isbn))
            {
                return Result(action, 110, "The book is not in the vault");
            }
            if (action == "DeleteBook")
            {
                data.DeletedFromVault.Add(account.Username + "/" + isbn);
            }
            else
            {
                data.DeletedFromVault.Remove(account.Username + "/" + isbn);
            }
            return Result(action, 100, null);
        }

        /// <summary>
        /// 400 with the file host's address of a held book, in the format that the client
        /// information prefers (XPS for "XPS-PDF"); 401 for a book not held, 410 for a loan past
        /// its end. Purchased (type 1) XPS books come with SOLMELIA DRM.
        /// </summary>
        private static XElement Download(XElement call, StandInAccount account, StandInData data)
        {
            const string action = "RequestClientDownloadWithTokenEx";
            string isbn = Value(call, "isbn");
            var book = data.FindBook(isbn);
            DateTime expires;
            if (book == null || !Holds(account, data, isbn))
            {
                return Result(action, 401, "The book is not in the vault");
            }
            if (data.LoansOf(account.Username).TryGetValue(isbn, out expires) && expires <= DateTime.UtcNow)
            {
                return Result(action, 410, "The loan has ended");
            }
            bool drm = Value(call, "transactionType") == "1" && book.Format == "XPS";
            var preferred = XElement.Parse(Value(call, "clientInfo") ?? "<ClientInfo/>").Descendants("BookInfo").Select(b => (string)b.Attribute("PreferredFormat")).FirstOrDefault();
            bool xps = preferred == null ? book.Format == "XPS" : preferred.StartsWith("XPS");
            return Result(action, 400, null, new XElement(Ns + "Url", FileHostService.BookUrl(data, book, xps, drm)));
        }
    }
}
