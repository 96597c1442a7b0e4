// Stand-in: the small data set of the stand-in servers (books, categories, accounts).
// Each service adds what else it needs in its own part of this partial class.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// A book of the stand-in catalogue.
    /// </summary>
    public class StandInBook
    {
        public string Isbn { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string Publisher { get; set; }
        public string Category { get; set; }
        /// <summary>"XPS" or "EPUB" (e-books), or a printed binding such as "Hardcover".</summary>
        public string Format { get; set; }
        public bool IsEBook { get { return Format == "XPS" || Format == "EPUB"; } }
        /// <summary>The format as the store names it: "Digital Download" for an e-book, else the binding.</summary>
        public string StoreFormat { get { return IsEBook ? "Digital Download" : Format; } }
        public decimal Price { get; set; }
        public bool IsFree { get { return Price == 0m; } }
    }

    /// <summary>
    /// An account of the stand-in sign-in services. Billing answers unpaid unless a test's own
    /// call sets <see cref="IsPaid"/>.
    /// </summary>
    public class StandInAccount
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string LibraryId { get; set; }
        public bool IsPaid { get; set; }
        public List<string> OwnedIsbns { get; } = new List<string>();
    }

    /// <summary>
    /// The data the stand-in services answer from. One instance per server; services lock it
    /// while they read or change it.
    /// </summary>
    public partial class StandInData
    {
        /// <summary>
        /// The address the server answers on, ending with a slash (for URLs it hands out).
        /// </summary>
        public string BaseUrl { get; set; }

        public List<StandInBook> Books { get; } = new List<StandInBook>
        {
            new StandInBook { Isbn = "9780000000011", Title = "The Quiet Harbour", Author = "Ada Marsh", Publisher = "Northgate", Category = "Fiction", Format = "EPUB", Price = 9.99m },
            new StandInBook { Isbn = "9780000000028", Title = "Harbour Lights", Author = "Ada Marsh", Publisher = "Northgate", Category = "Fiction", Format = "XPS", Price = 12.50m },
            new StandInBook { Isbn = "9780000000035", Title = "A Short History of Maps", Author = "Tom Reyes", Publisher = "Atlas House", Category = "History", Format = "EPUB", Price = 15.00m },
            new StandInBook { Isbn = "9780000000042", Title = "Rivers of the North", Author = "Tom Reyes", Publisher = "Atlas House", Category = "History", Format = "XPS", Price = 7.25m },
            new StandInBook { Isbn = "9780000000059", Title = "Cooking with Rain", Author = "Lena Ost", Publisher = "Kettle", Category = "Cooking", Format = "EPUB", Price = 0m },
            new StandInBook { Isbn = "9780000000066", Title = "Bread and Time", Author = "Lena Ost", Publisher = "Kettle", Category = "Cooking", Format = "EPUB", Price = 4.99m },
            new StandInBook { Isbn = "9780000000073", Title = "Atlas of Old Roads", Author = "Tom Reyes", Publisher = "Atlas House", Category = "History", Format = "Hardcover", Price = 24.00m },
            new StandInBook { Isbn = "9780000000080", Title = "Soups for Winter", Author = "Lena Ost", Publisher = "Kettle", Category = "Cooking", Format = "Paperback", Price = 11.00m },
        };

        /// <summary>
        /// Accounts by user name (case-insensitive).
        /// </summary>
        public Dictionary<string, StandInAccount> Accounts { get; } = new Dictionary<string, StandInAccount>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Signed-in sessions: token to user name.
        /// </summary>
        public Dictionary<string, string> Sessions { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Opens a session for the user and returns its token.
        /// </summary>
        public string CreateSession(string username)
        {
            lock (this)
            {
                string token = Guid.NewGuid().ToString("N");
                Sessions[token] = username;
                return token;
            }
        }

        /// <summary>
        /// The account of a session token, or null.
        /// </summary>
        public StandInAccount AccountOf(string token)
        {
            lock (this)
            {
                string user;
                StandInAccount account;
                return token != null && Sessions.TryGetValue(token, out user) && Accounts.TryGetValue(user, out account) ? account : null;
            }
        }

        public StandInBook FindBook(string isbn)
        {
            return Books.FirstOrDefault(b => b.Isbn == isbn);
        }
    }
}
