// Stand-in: the store's part of the stand-in data: categories, catalogs, carts, stored cards,
// shipping addresses, coupons and countries, all worked out from the shared book list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// A line of a stand-in cart.
    /// </summary>
    public class StandInCartLine
    {
        public string Isbn { get; set; }
        public int Quantity { get; set; }
    }

    public partial class StandInData
    {
        /// <summary>The store's currency.</summary>
        public string StoreCurrency { get; set; } = "USD";

        /// <summary>Sales tax rate applied to cart subtotals.</summary>
        public decimal TaxRate { get; set; } = 0.08m;

        /// <summary>Coupon codes and their discount rates.</summary>
        public Dictionary<string, decimal> Coupons { get; } = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase) { { "SAVE10", 0.10m } };

        /// <summary>Carts by user name.</summary>
        public Dictionary<string, List<StandInCartLine>> Carts { get; } = new Dictionary<string, List<StandInCartLine>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Stored cards (the payment elements as sent) by user name.</summary>
        public Dictionary<string, List<XElement>> Cards { get; } = new Dictionary<string, List<XElement>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Shipping addresses (the elements as sent) by user name.</summary>
        public Dictionary<string, List<XElement>> Shipping { get; } = new Dictionary<string, List<XElement>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Countries by code, each with its states (code to name).</summary>
        public Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> Countries { get; } = new Dictionary<string, KeyValuePair<string, Dictionary<string, string>>>
        {
            { "US", new KeyValuePair<string, Dictionary<string, string>>("United States", new Dictionary<string, string> { { "NY", "New York" }, { "CA", "California" }, { "TX", "Texas" } }) },
            { "CA", new KeyValuePair<string, Dictionary<string, string>>("Canada", new Dictionary<string, string> { { "ON", "Ontario" }, { "QC", "Quebec" } }) },
        };

        /// <summary>
        /// The categories: one per distinct book category, numbered from 1 in order of appearance.
        /// </summary>
        public List<KeyValuePair<int, string>> StoreCategories()
        {
            return Books.Select(b => b.Category).Distinct().Select((c, i) => new KeyValuePair<int, string>(i + 1, c)).ToList();
        }

        /// <summary>
        /// The catalogs listed under a code: WHATSNEW (every book), FEATURED (one per category),
        /// COLLECTIONS (free books, books under 10).
        /// </summary>
        public List<KeyValuePair<string, string>> StoreCatalogs(string code)
        {
            switch ((code ?? "").ToUpperInvariant())
            {
                case "WHATSNEW": return new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("WHATSNEW", "What's new") };
                case "FEATURED": return StoreCategories().Select(c => new KeyValuePair<string, string>("CAT-" + c.Value, c.Value)).ToList();
                case "COLLECTIONS": return new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("FREE", "Free books"), new KeyValuePair<string, string>("UNDER10", "Under 10") };
                default: return new List<KeyValuePair<string, string>>();
            }
        }

        /// <summary>
        /// The books of a catalog.
        /// </summary>
        public List<StandInBook> CatalogBooks(string catalogId)
        {
            if (catalogId == "WHATSNEW") return Books.ToList();
            if (catalogId == "FREE") return Books.Where(b => b.IsFree).ToList();
            if (catalogId == "UNDER10") return Books.Where(b => b.Price < 10m).ToList();
            if (catalogId != null && catalogId.StartsWith("CAT-")) return Books.Where(b => b.Category == catalogId.Substring(4)).ToList();
            return new List<StandInBook>();
        }

        /// <summary>
        /// A book as the browse, catalog, search and recommendation services list it.
        /// </summary>
        public XElement BrowseBookElement(StandInBook b)
        {
            var category = StoreCategories().First(c => c.Value == b.Category);
            return new XElement("Book",
                new XElement("QueryingCategoryId", category.Key),
                new XElement("PublisherKey", b.Category),
                new XElement("Title", b.Title),
                new XElement("ISBN", b.Isbn),
                new XElement("Price", b.Price.ToString(CultureInfo.InvariantCulture)),
                new XElement("ProductListPrice", b.Price.ToString(CultureInfo.InvariantCulture)),
                new XElement("Author", b.Author),
                new XElement("PublisherName", b.Publisher),
                new XElement("ProductTSN", b.Isbn),
                new XElement("AlternateFormats"),
                new XElement("ProductFormat", b.StoreFormat),
                new XElement("ProductPreviewAvailable", b.IsFree ? "false" : "true"));
        }

        /// <summary>
        /// A user's cart with its lines and totals, as the gateway's CartOutput.
        /// </summary>
        public XElement CartOutput(string user)
        {
            List<StandInCartLine> lines;
            if (!Carts.TryGetValue(user, out lines)) lines = new List<StandInCartLine>();
            var subtotal = lines.Sum(l => FindBook(l.Isbn).Price * l.Quantity);
            var tax = Math.Round(subtotal * TaxRate, 2);
            var postage = lines.Count > 0 ? 3.99m : 0m;
            Func<decimal, string> money = d => d.ToString("0.00", CultureInfo.InvariantCulture);
            return new XElement("CartOutput",
                lines.Select(l => new XElement("CartLineOut",
                    new XElement("PrimaryKey", new XAttribute("type", "ISBN"), l.Isbn),
                    new XElement("ProductTSN", l.Isbn),
                    new XElement("ProductBTKey", l.Isbn),
                    new XElement("ProductName", FindBook(l.Isbn).Title),
                    new XElement("Quantity", l.Quantity),
                    new XElement("ProductYourPrice", money(FindBook(l.Isbn).Price)))),
                new XElement("Totals",
                    new XElement("CartSubtotal", money(subtotal)),
                    new XElement("CartTax", money(tax)),
                    new XElement("CartPostage", money(postage)),
                    new XElement("CartTotal", money(subtotal + tax + postage))));
        }
    }
}
