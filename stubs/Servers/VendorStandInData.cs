// Stand-in: the libraries of the Midezo vendor API (Axis 360) and the vendor and book vault
// identities it hands out. Part of the stand-in data set (see StandInData.cs).
using System;
using System.Collections.Generic;

namespace StandIns.Servers
{
    /// <summary>
    /// A library of the stand-in vendor API.
    /// </summary>
    public class StandInLibrary
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string CountryName { get; set; }
        /// <summary>"Password" or "Barcode".</summary>
        public string Authentication { get; set; }
        public bool PinRequired { get; set; }
    }

    public partial class StandInData
    {
        public List<StandInLibrary> Libraries { get; } = new List<StandInLibrary>
        {
            new StandInLibrary { Id = "1001", Name = "Harbour Public Library", City = "Portland", State = "ME", Country = "US", CountryName = "United States", Authentication = "Barcode", PinRequired = true },
            new StandInLibrary { Id = "1002", Name = "Lakeside Branch Library", City = "Bangor", State = "ME", Country = "US", CountryName = "United States", Authentication = "Barcode", PinRequired = false },
            new StandInLibrary { Id = "1003", Name = "Riverside Library", City = "Austin", State = "TX", Country = "US", CountryName = "United States", Authentication = "Password", PinRequired = false },
            new StandInLibrary { Id = "2001", Name = "Northgate Library", City = "Halifax", State = "NS", Country = "CA", CountryName = "Canada", Authentication = "Barcode", PinRequired = true },
        };

        /// <summary>
        /// Vendor access tokens: token to library id.
        /// </summary>
        public Dictionary<string, string> VendorTokens { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Book vault ids handed out by patron authentication: id to user name.
        /// </summary>
        public Dictionary<string, string> BookVaultIds { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// User names whose forgotten PIN the book vault was asked to send.
        /// </summary>
        public List<string> PinsSent { get; } = new List<string>();
    }
}
