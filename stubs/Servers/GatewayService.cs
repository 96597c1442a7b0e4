// Stand-in: the store gateway, Store.svc/processxml. It reads the client's
// <Gateway><State><SessionId/></State><Request><Operation/><InputData/></Request></Gateway> and
// answers <Gateway><State/><Response><ReturnCode/><ReturnMessage/><OutputData/><Errors/></Response></Gateway>
// from the stand-in data. Billing answers unpaid: checkout and purchase are refused unless a
// test has set the account paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace StandIns.Servers
{
    /// <summary>
    /// The store gateway: account, cart, payment, shipping, coupon, country and purchase calls.
    /// </summary>
    public class GatewayService : IStandInService
    {
        public bool TryHandle(HttpListenerContext context, StandInData data)
        {
            if (!context.Request.Url.AbsolutePath.EndsWith("/Store.svc/processxml", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            var request = XDocument.Parse(StandInServer.ReadBody(context)).Root;
            var session = (string)request.Element("State")?.Element("SessionId") ?? context.Request.QueryString["sessionid"];
            var op = (string)request.Element("Request").Element("Operation");
            var input = request.Element("Request").Element("InputData") ?? new XElement("InputData");
            var reply = new Reply { Session = session };
            lock (data)
            {
                Answer(op, input, data, reply);
            }
            StandInServer.Reply(context, 200, "text/xml; charset=utf-8", reply.ToXml().ToString());
            return true;
        }

        private class Reply
        {
            public string Session;
            public int Code;
            public readonly List<XElement> Output = new List<XElement>();
            public readonly List<KeyValuePair<int, string>> Errors = new List<KeyValuePair<int, string>>();

            public void Fail(int code, int error, string text)
            {
                Code = code;
                Errors.Add(new KeyValuePair<int, string>(error, text));
            }

            public XDocument ToXml()
            {
                return new XDocument(new XElement("Gateway",
                    new XElement("State", new XElement("SessionId", Session), new XElement("ClientLanguage", new XAttribute("code", "en"), "en")),
                    new XElement("Response",
                        new XElement("ReturnCode", Code),
                        new XElement("ReturnMessage", Code == 0 ? "OK" : "Error"),
                        new XElement("OutputData", Output),
                        new XElement("Errors", new XAttribute("count", Errors.Count),
                            Errors.Select(e => new XElement("Error", new XElement("ErrorCode", e.Key), new XElement("ErrorText", e.Value)))))));
            }
        }

        private static string Get(XElement input, string name)
        {
            return (string)input.Element(name) ?? "";
        }

        private static void Answer(string op, XElement input, StandInData data, Reply reply)
        {
            switch (op)
            {
                case "Login":
                    {
                        StandInAccount account;
                        if (!data.Accounts.TryGetValue(Get(input, "UserName"), out account) || account.Password != Get(input, "Password"))
                        {
                            reply.Fail(2, 120, "Invalid user name or password");
                            return;
                        }
                        reply.Session = data.CreateSession(account.Username);
                        reply.Output.Add(Registration(account, false));
                        return;
                    }
                case "CreateAccount":
                    {
                        if (data.Accounts.ContainsKey(Get(input, "UserName")) || data.Accounts.Values.Any(a => a.Email == Get(input, "UserEmail")))
                        {
                            reply.Fail(2, 316, "E-mail address already used");
                            return;
                        }
                        var account = new StandInAccount { Username = Get(input, "UserName"), Password = Get(input, "Password"), Email = Get(input, "UserEmail") };
                        data.Accounts[account.Username] = account;
                        reply.Session = data.CreateSession(account.Username);
                        reply.Output.Add(Registration(account, true));
                        return;
                    }
                case "ForgotPassword":
                    if (!data.Accounts.Values.Any(a => string.Equals(a.Email, Get(input, "UserEmail"), StringComparison.OrdinalIgnoreCase)))
                    {
                        reply.Fail(2, 140, "No account has this e-mail address");
                    }
                    return;
                case "GetCountries":
                    reply.Output.Add(new XElement("Countries", data.Countries.Select(c => new XElement("Country", new XAttribute("code", c.Key), new XAttribute("name", c.Value.Key)))));
                    return;
                case "GetStates":
                    {
                        KeyValuePair<string, Dictionary<string, string>> country;
                        data.Countries.TryGetValue(Get(input, "CountryCode"), out country);
                        reply.Output.Add(new XElement("States", (country.Value ?? new Dictionary<string, string>()).Select(s => new XElement("State", new XAttribute("code", s.Key), s.Value))));
                        return;
                    }
            }

            var user = data.AccountOf(reply.Session);
            if (user == null)
            {
                reply.Fail(100, 134, "Not signed in");
                return;
            }
            List<StandInCartLine> cart;
            if (!data.Carts.TryGetValue(user.Username, out cart))
            {
                data.Carts[user.Username] = cart = new List<StandInCartLine>();
            }
            int quantity;
            int.TryParse(Get(input, "Quantity"), out quantity);
            var book = data.FindBook(Get(input, "ISBN"));

            switch (op)
            {
                case "UpdateAccount":
                    if (user.Password != Get(input, "Password"))
                    {
                        reply.Fail(2, 120, "Invalid user name or password");
                        return;
                    }
                    user.Email = Get(input, "UserEmail");
                    user.Password = Get(input, "NewPassword");
                    return;
                case "DisplayCart":
                    break;
                case "AddToCart":
                    if (book == null)
                    {
                        reply.Fail(2, 826, "Product not found");
                        return;
                    }
                    var line = cart.FirstOrDefault(l => l.Isbn == book.Isbn);
                    if (line == null)
                        cart.Add(new StandInCartLine { Isbn = book.Isbn, Quantity = Math.Max(quantity, 1) });
                    else
                        line.Quantity += Math.Max(quantity, 1);
                    break;
                case "RemoveFromCart":
                    cart.RemoveAll(l => l.Isbn == Get(input, "ISBN"));
                    break;
                case "UpdateCart":
                    var changed = cart.FirstOrDefault(l => l.Isbn == Get(input, "ISBN"));
                    if (changed == null)
                    {
                        reply.Fail(2, 826, "Product not in the cart");
                        return;
                    }
                    if (quantity <= 0)
                        cart.Remove(changed);
                    else
                        changed.Quantity = quantity;
                    break;
                case "Checkout":
                    if (cart.Count == 0)
                    {
                        reply.Fail(2, 860, "The cart is empty");
                        return;
                    }
                    if (!Bill(data, user, reply))
                        return;
                    user.OwnedIsbns.AddRange(cart.Select(l => l.Isbn).Where(i => !user.OwnedIsbns.Contains(i)));
                    cart.Clear();
                    break;
                case "GetPaymentInfo":
                    {
                        List<XElement> card;
                        if (!data.Cards.TryGetValue(user.Username, out card))
                        {
                            reply.Fail(900, 903, "No credit card on file");
                            return;
                        }
                        reply.Output.Add(new XElement("PaymentInfo", card.Where(e => e.Name != "SecurityCode")));
                        return;
                    }
                case "UpdatePaymentInfo":
                    {
                        var number = Get(input, "AccountNumber");
                        int month;
                        int.TryParse(Get(input, "ExpirationMonth"), out month);
                        if (!IsCardNumber(number))
                            reply.Fail(900, 905, "Invalid account number");
                        if (month < 1 || month > 12)
                            reply.Fail(900, 906, "Invalid expiration month");
                        if (reply.Code == 0)
                            data.Cards[user.Username] = input.Elements().ToList();
                        return;
                    }
                case "ClearPaymentInfo":
                    data.Cards.Remove(user.Username);
                    return;
                case "UpdateShippingInfo":
                    {
                        KeyValuePair<string, Dictionary<string, string>> country;
                        if (!data.Countries.TryGetValue(Get(input, "ShipCountryCode"), out country) || !country.Value.ContainsKey(Get(input, "ShipState")))
                        {
                            reply.Fail(2, 830, "Invalid shipping state or country");
                            return;
                        }
                        data.Shipping[user.Username] = input.Elements().ToList();
                        return;
                    }
                case "ValidateCoupon":
                    {
                        decimal rate;
                        if (!data.Coupons.TryGetValue(Get(input, "CouponCode"), out rate))
                        {
                            reply.Fail(2, 850, "Invalid coupon code");
                            return;
                        }
                        var isbns = input.Elements("ProductTSN").Select(e => e.Value).ToList();
                        var total = isbns.Select(data.FindBook).Where(b => b != null)
                            .Sum(b => b.Price * (cart.FirstOrDefault(l => l.Isbn == b.Isbn)?.Quantity ?? 1));
                        var savings = Math.Round(total * rate, 2);
                        // Checkout sends the cart's lines: their total is the cart's, tax and postage
                        // included. A single book bought at once is its price.
                        if (cart.Count > 0 && cart.All(l => isbns.Contains(l.Isbn)))
                            total = (decimal)data.CartOutput(user.Username).Element("Totals").Element("CartTotal");
                        reply.Output.Add(new XElement("Coupon", new XElement("PromoSavings", savings), new XElement("CartTotal", total - savings)));
                        return;
                    }
                case "BuyNow":
                case "Preview":
                    if (book == null)
                    {
                        reply.Fail(2, 826, "Product not found");
                        return;
                    }
                    if (op == "Preview")
                        return;
                    if (user.OwnedIsbns.Contains(book.Isbn))
                    {
                        reply.Fail(2, 827, "Already purchased");
                        return;
                    }
                    if (book.IsFree || Bill(data, user, reply))
                    {
                        if (Get(input, "ValidateOnly") != "Y")
                            user.OwnedIsbns.Add(book.Isbn);
                    }
                    return;
                default:
                    reply.Fail(2, 10, "Unknown operation " + op);
                    return;
            }
            reply.Output.Add(data.CartOutput(user.Username));
        }

        /// <summary>
        /// Billing: a card must be on file, and the account must have been set paid.
        /// </summary>
        private static bool Bill(StandInData data, StandInAccount user, Reply reply)
        {
            if (!data.Cards.ContainsKey(user.Username))
            {
                reply.Fail(900, 903, "No credit card on file");
                return false;
            }
            if (!user.IsPaid)
            {
                reply.Fail(2, 806, "The card was declined");
                return false;
            }
            return true;
        }

        private static XElement Registration(StandInAccount account, bool isNew)
        {
            return new XElement("Registration",
                new XElement("UserNum", Math.Abs(account.Username.GetHashCode() % 100000)),
                new XElement("UserName", account.Username),
                new XElement("UserEmail", account.Email),
                new XElement("UserNewAccount", isNew ? "YES" : "NO"),
                new XElement("UserAuthenticated", "YES"));
        }

        /// <summary>
        /// Digits only, 15 or 16 of them, passing the Luhn check.
        /// </summary>
        private static bool IsCardNumber(string number)
        {
            if (!(number.Length == 15 || number.Length == 16) || !number.All(char.IsDigit))
                return false;
            int sum = 0;
            for (int i = 0; i < number.Length; i++)
            {
                int d = number[number.Length - 1 - i] - '0';
                if (i % 2 == 1)
                    d = d * 2 > 9 ? d * 2 - 9 : d * 2;
                sum += d;
            }
            return sum % 10 == 0;
        }
    }
}
