// Stand-in: the Midezo vendor API (Axis 360) under Services/VendorAPI/: access token, patron
// authentication, the library countries, states and lists, and a library's settings.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// Answers the vendor API from <see cref="StandInData.Libraries"/> and <see cref="StandInData.Accounts"/>.
    /// </summary>
    public class VendorApiService : IStandInService
    {
        private const string Prefix = "/Services/VendorAPI/";
        private static readonly XNamespace Ns = "http://midezoapi.baker-taylor.com/vendorAPI";

        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            string path = context.Request.Url.AbsolutePath;
            if (!path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string[] parts = path.Substring(Prefix.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
            lock (data)
            {
                switch (parts[0])
                {
                    case "accesstoken":
                        AccessToken(context, data);
                        break;
                    case "patronauth":
                        PatronAuth(context, data, parts.Length > 3 ? parts[2] : null, parts.Length > 3 ? parts[3] : null);
                        break;
                    case "browseLibraryList":
                        Browse(context, data, parts.Length > 2 ? parts[2] : "");
                        break;
                    case "getLibraryList":
                        List(context, data, parts.Skip(2).Select(p => p == "null" ? "" : p).Concat(new[] { "", "", "" }).ToArray());
                        break;
                    case "getLibrarySettings":
                        Settings(context, data);
                        break;
                    default:
                        StandInServer.Reply(context, 404, "text/plain", "Unknown vendor call " + parts[0]);
                        break;
                }
            }
            return true;
        }

        private static void AccessToken(HttpListenerContext context, StandInData data)
        {
            // Basic base64(UTF-16 "vendorId:vendorPassword:libraryId").
            string header = context.Request.Headers["Authorization"] ?? "";
            string[] fields = null;
            if (header.StartsWith("Basic "))
            {
                try
                {
                    fields = Encoding.Unicode.GetString(Convert.FromBase64String(header.Substring(6))).Split(':');
                }
                catch (FormatException)
                {
                }
            }
            if (fields == null || fields.Length != 3 || !data.Libraries.Any(l => l.Id == fields[2]))
            {
                StandInServer.Reply(context, 401, "text/plain", "Unknown vendor or library");
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            data.VendorTokens[token] = fields[2];
            StandInServer.Reply(context, 200, "application/json", "{\"access_token\":\"" + token + "\",\"token_type\":\"Bearer\"}");
        }

        /// <summary>
        /// The library of a request whose bearer token was issued for its Library header, or null.
        /// </summary>
        private static StandInLibrary Authorized(HttpListenerContext context, StandInData data)
        {
            string header = context.Request.Headers["Authorization"] ?? "";
            string libraryId = context.Request.Headers["Library"];
            string tokenLibrary;
            if (!header.StartsWith("Bearer ") || !data.VendorTokens.TryGetValue(header.Substring(7), out tokenLibrary) || tokenLibrary != libraryId)
            {
                return null;
            }
            return data.Libraries.FirstOrDefault(l => l.Id == libraryId);
        }

        private static void PatronAuth(HttpListenerContext context, StandInData data, string user, string password)
        {
            var library = Authorized(context, data);
            StandInAccount account;
            if (library == null || user == null || !data.Accounts.TryGetValue(user, out account)
                || (account.LibraryId != null && account.LibraryId != library.Id)
                || ((library.PinRequired || library.Authentication == "Password") && account.Password != password))
            {
                StandInServer.Reply(context, 403, "text/plain", "Invalid library card number and PIN");
                return;
            }
            string id = data.BookVaultIds.FirstOrDefault(p => string.Equals(p.Value, account.Username, StringComparison.OrdinalIgnoreCase)).Key;
            if (id == null)
            {
                id = Guid.NewGuid().ToString();
                data.BookVaultIds[id] = account.Username;
            }
            Xml(context, new XElement(Ns + "patronAuthResponse", new XElement(Ns + "bookVaultUUID", id)));
        }

        private static void Browse(HttpListenerContext context, StandInData data, string country)
        {
            // No country: the countries; a country: its states.
            var items = string.IsNullOrEmpty(country)
                ? data.Libraries.GroupBy(l => l.Country).Select(g => new { Code = g.Key, Display = g.First().CountryName })
                : data.Libraries.Where(l => l.Country == country).GroupBy(l => l.State).Select(g => new { Code = g.Key, Display = g.Key });
            Xml(context, new XElement(Ns + "browseLibraryListResponse",
                items.OrderBy(i => i.Display).Select(i => new XElement(Ns + "item", new XElement(Ns + "itemCode", i.Code), new XElement(Ns + "itemDisplay", i.Display)))));
        }

        private static void List(HttpListenerContext context, StandInData data, string[] filter)
        {
            var found = data.Libraries.Where(l => (filter[0] == "" || l.Country == filter[0]) && (filter[1] == "" || l.State == filter[1])
                && (filter[2] == "" || l.Name.IndexOf(filter[2], StringComparison.OrdinalIgnoreCase) >= 0 || l.City.IndexOf(filter[2], StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            if (found.Count == 0)
            {
                StandInServer.Reply(context, 404, "text/plain", "No library found");
                return;
            }
            Xml(context, new XElement(Ns + "getLibraryListResponse", found.Select(l => new XElement(Ns + "libraryInformation",
                new XElement(Ns + "libraryId", l.Id), new XElement(Ns + "libraryName", l.Name), new XElement(Ns + "libraryCity", l.City),
                new XElement(Ns + "libraryState", l.State), new XElement(Ns + "libraryCountry", l.Country)))));
        }

        private static void Settings(HttpListenerContext context, StandInData data)
        {
            var l = Authorized(context, data);
            if (l == null)
            {
                StandInServer.Reply(context, 403, "text/plain", "Not authorized for this library");
                return;
            }
            Xml(context, new XElement(Ns + "getLibrarySettingsResponse", new XElement(Ns + "libraryInformation",
                new XElement(Ns + "libraryId", l.Id), new XElement(Ns + "libraryName", l.Name), new XElement(Ns + "libraryLogo", ""),
                new XElement(Ns + "libraryAuthentication", l.Authentication), new XElement(Ns + "pinRequired", l.PinRequired ? "Y" : "N"),
                new XElement(Ns + "libraryAcoustik", "N"))));
        }

        private static void Xml(HttpListenerContext context, XElement root)
        {
            StandInServer.Reply(context, 200, "application/xml", new XDocument(root).ToString());
        }
    }
}
