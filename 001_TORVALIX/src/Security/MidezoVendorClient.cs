using TORVALIX.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;

namespace TORVALIX.Security
{
    /// <summary>
    /// This is a WebAPI client for a single Axis 360 instance.
    /// </summary>
    public class MidezoVendorClient
    {
        private const string MidezoNamespace = "http://midezoapi.baker-taylor.com/vendorAPI";
        private const string MidezoVendorId = "YOUR_VENDOR_ID";
        private const string MidezoVendorPassword = "YOUR_VENDOR_PASSWORD";
        private readonly Uri _midezoBaseUri;

        /// <summary>
        /// Creates a client instance.
        /// </summary>
        /// <param name="midezoBaseUrl">Specifies the URL of the Midezo instance.</param>
        public MidezoVendorClient(string midezoBaseUrl)
        {
            // Throws if the URL is not absolute. Request paths are relative, so a base without a
            // trailing '/' drops its last path segment when they are resolved.
            this._midezoBaseUri = new Uri(midezoBaseUrl);
        }

        /// <summary>
        /// At the highest level (see below), will return a list of supported countries.
        /// </summary>
        /// <returns>Multiple Item objects, each of which represent a supported country.</returns>
        public IEnumerable<Item> GetLibraryCountries()
        {
            // A null country leaves the last path segment empty, which asks for the top level of
            // the hierarchy.
            return GetLibraryStates(null);
        }

        /// <summary>
        /// Fetches a list of possible intended values for "state".
        /// 
        /// The Axis 360 API endpoint used is browseLibraryList.
        /// </summary>
        /// <param name="country">Intended to be the country value chosen by the user. Pass in null to continue to hierarchically pinpoint your library; states are in a hierarchical relationship to countries, libraries are in a hierarchical relationship to states, etc.</param>
        /// <returns>Multiple Item objects, each of which represent a library state; null if the request fails.</returns>
        public IEnumerable<Item> GetLibraryStates(string country)
        {
            var client = new HttpClient { BaseAddress = _midezoBaseUri };
            // Formatting null gives an empty string, so the path ends in "v2/".
            HttpResponseMessage response = client.GetAsync(string.Format("Services/VendorAPI/browseLibraryList/v2/{0}", country)).Result;
            if (response.IsSuccessStatusCode)
            {
                string apiResponse = response.Content.ReadAsStringAsync().Result;
                XDocument xDocument = XDocument.Parse(apiResponse);
                IEnumerable<XElement> states = xDocument.Descendants(XName.Get("item", MidezoNamespace));
                // The projection is lazy. A missing itemCode or itemDisplay throws only when the
                // result is enumerated, and each enumeration builds new Item objects.
                return states.Select(state => new Item
                {
                    Code = state.Descendants(XName.Get("itemCode", MidezoNamespace)).First().Value,
                    Display = state.Descendants(XName.Get("itemDisplay", MidezoNamespace)).First().Value
                });
            }
            // Any failure status gives null here, while GetLibraryList throws instead.
            return null;
        }

        /// <summary>
        /// Gets a list of libraries within the specified state for a given Axis 360 instance.
        /// </summary>
        /// <param name="country">Specifying the country is optional; pass null for all countries.</param>
        /// <param name="state">Specifying the state is optional; pass null for all states.</param>
        /// <param name="keyword">Specifying a keyword is optional; pass null to return all libraries in the specified state.</param>
        /// <returns>Multiple Library objects if libraries are found; an empty list if no matches are found. Throws if a server error occurs.</returns>
        public IEnumerable<Library> GetLibraryList(string country = null, string state = null, string keyword = null)
        {
            // Empty filters become the literal "null" so all three path segments are always
            // present.
            if (string.IsNullOrEmpty(country))
            {
                country = "null";
            }

            if (string.IsNullOrEmpty(state))
            {
                state = "null";
            }

            if (string.IsNullOrEmpty(keyword))
            {
                keyword = "null";
            }

            var client = new HttpClient { BaseAddress = _midezoBaseUri };
            HttpResponseMessage response = client.GetAsync(string.Format("Services/VendorAPI/getLibraryList/v2/{0}/{1}/{2}", country, state, keyword)).Result;
            if (response.IsSuccessStatusCode)
            {
                string apiResponse = response.Content.ReadAsStringAsync().Result;
                XDocument xDocument = XDocument.Parse(apiResponse);
                IEnumerable<XElement> libraryElements = xDocument.Descendants(XName.Get("libraryInformation", MidezoNamespace));
                return libraryElements.Select(library =>
                    new Library
                    {
                        Id = library.Descendants(XName.Get("libraryId", MidezoNamespace)).First().Value,
                        Name = library.Descendants(XName.Get("libraryName", MidezoNamespace)).First().Value,
                        City = library.Descendants(XName.Get("libraryCity", MidezoNamespace)).First().Value,
                        State = library.Descendants(XName.Get("libraryState", MidezoNamespace)).First().Value,
                        Country = library.Descendants(XName.Get("libraryCountry", MidezoNamespace)).First().Value
                    });
            }

            // A 404 means no library matched, so the result is an empty list. Any other failure
            // status throws.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return new List<Library>();
            }

            throw new Exception("Unexpected response from Midezo: " + response.StatusCode);
        }

        /// <summary>
        /// Requests settings for a specific library. This is a required pre-cursor for authenticating 
        /// a patron.
        /// </summary>
        /// <param name="libraryId">Specifies the library to collect configuration for.</param>
        /// <param name="vendorToken">The OAuth-style token returned by the authenticateVendor API endpoint.</param>
        /// <returns>A populated LibraryInfo instance is returned if successful. Otherwise throws.</returns>
        public LibraryInfo GetLibraryInfo(string libraryId, string vendorToken)
        {
            if (string.IsNullOrEmpty(libraryId))
            {
                throw new ArgumentNullException("libraryId");
            }

            if (string.IsNullOrEmpty(libraryId))
            {
                throw new ArgumentNullException("vendorToken");
            }

            var client = new HttpClient { BaseAddress = _midezoBaseUri };
            // Both headers go on this fresh client only, so they apply just to this request.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", vendorToken);
            client.DefaultRequestHeaders.Add("Library", libraryId);

            HttpResponseMessage response = client.GetAsync("Services/VendorAPI/getLibrarySettings/v2").Result;
            if (response.IsSuccessStatusCode)
            {
                string xmlContent = response.Content.ReadAsStringAsync().Result;
                XDocument xDocument = XDocument.Parse(xmlContent);
                // Single throws unless exactly one libraryInformation element is present.
                XElement librarySettings = xDocument.Descendants(XName.Get("libraryInformation", MidezoNamespace)).Single();

                var libraryInfo = new LibraryInfo
                {
                    Id = librarySettings.Descendants(XName.Get("libraryId", MidezoNamespace)).First().Value,
                    Name = librarySettings.Descendants(XName.Get("libraryName", MidezoNamespace)).First().Value,
                    Logo = librarySettings.Descendants(XName.Get("libraryLogo", MidezoNamespace)).First().Value,
                    Authentication = librarySettings.Descendants(XName.Get("libraryAuthentication", MidezoNamespace)).First().Value,
                    PinRequired = librarySettings.Descendants(XName.Get("pinRequired", MidezoNamespace)).First().Value.ToUpper() == "Y",
                    Acoustik = librarySettings.Descendants(XName.Get("libraryAcoustik", MidezoNamespace)).First().Value.ToUpper() == "Y"
                };
                return libraryInfo;
            }

            // A 403 is reported with the library id in the message.
            if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                throw new Exception(string.Format("Failed to get library info for \"{0}\"", libraryId));   
            }
            throw new Exception("Unexpected response from Midezo: " + response.StatusCode);
        }

        /// <summary>
        /// Authenticates client application and returns an e-commerce token.
        /// </summary>
        /// <remarks>
        /// This corresponds to the Authenticate Vendor endpoint of the Axis 360 API.
        /// </remarks>
        /// <param name="libraryId">Specifies the library to collect configuration for.</param>
        /// <returns>A vendor token is returned if successful. Otherwise throws.</returns>
        public string AuthenticateVendor(string libraryId)
        {
            if (string.IsNullOrEmpty(libraryId))
            {
                throw new ArgumentNullException("libraryId");
            }
            
            // The credential is "id:password:libraryId", encoded as UTF-16 bytes and then Base64.
            // For example, "a:b:c" becomes 10 bytes and 16 Base64 characters.
            string headerValue = string.Format("{0}:{1}:{2}", MidezoVendorId, MidezoVendorPassword, libraryId);
            string base64EncodedHeader = Convert.ToBase64String(Encoding.Unicode.GetBytes(headerValue));
            
            var client = new HttpClient { BaseAddress = _midezoBaseUri };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", base64EncodedHeader);
            
            // The token request sends no body. All inputs travel in the Authorization header.
            HttpResponseMessage response = client.PostAsync("Services/VendorAPI/accesstoken", null).Result;

            // Any non-success status throws HttpRequestException.
            response.EnsureSuccessStatusCode();

            string jsonResponse = response.Content.ReadAsStringAsync().Result;
            dynamic obj = JsonConvert.DeserializeObject(jsonResponse);
            // Reads the access_token property of the JSON reply.
            return obj.access_token;
        }

        /// <summary>
        /// Authenticates a patron with Axis 360 and returns the required credential.
        /// </summary>
        /// <param name="username">Axis 360 patron's username.</param>
        /// <param name="password">Axis 360 patron's password.</param>
        /// <param name="libraryId">Specifies the Axis 360 library to authenticate with.</param>
        /// <param name="vendorToken">The OAuth-style token returned by the authenticateVendor API endpoint.</param>
        /// <returns>The Axis 360 BookVault ID that is needed for user-specific content requests.</returns>
        /// <exception cref="UnauthorizedAccessException">The user's credentials were incorrect.</exception>
        public string AuthenticatePatron(string username, string password, string libraryId, string vendorToken)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException("username");
            }

            if (string.IsNullOrEmpty(libraryId))
            {
                throw new ArgumentNullException("libraryId");
            }

            if (string.IsNullOrEmpty(libraryId))
            {
                throw new ArgumentNullException("vendorToken");
            }

            var client = new HttpClient { BaseAddress = _midezoBaseUri };
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", vendorToken);
            client.DefaultRequestHeaders.Add("Library", libraryId);

            // Both values are escaped into path segments. A null password is sent as an empty
            // segment.
            HttpResponseMessage response = client.PostAsync(string.Format("Services/VendorAPI/patronauth/v2/{0}/{1}", Uri.EscapeDataString(username), Uri.EscapeDataString(password ?? string.Empty)), null).Result;
            if (response.IsSuccessStatusCode)
            {
                string apiResponse = response.Content.ReadAsStringAsync().Result;
                XDocument xDocument = XDocument.Parse(apiResponse);
                XElement bookVaultElement = xDocument.Descendants(XName.Get("bookVaultUUID", MidezoNamespace)).FirstOrDefault();
                // A success status without a non-empty bookVaultUUID still counts as a failure.
                if ((bookVaultElement == null) || String.IsNullOrEmpty(bookVaultElement.Value))
                {
                    throw new Exception("Axis 360 authentication did not return user's BookVault ID");
                }
                return bookVaultElement.Value;
            }

            // A 403 maps to UnauthorizedAccessException so callers can tell wrong credentials
            // apart from other errors.
            if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                throw new UnauthorizedAccessException("Invalid library card number and PIN");
            }

            throw new Exception("Unexpected response from Midezo: " + response.StatusCode);
        }
    }
}
