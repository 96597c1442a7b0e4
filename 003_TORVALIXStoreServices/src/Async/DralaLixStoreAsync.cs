using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using TORVALIX.Data;
using TORVALIX.Store.Data;

namespace TORVALIX.Store.Services.Async
{
    /// <summary>
    /// Client of the store gateway (Store.svc/processxml): account, cart, payment, shipping,
    /// coupon, country and purchase calls. Each request is a plain XML document
    /// &lt;Gateway&gt;&lt;State&gt;&lt;SessionId/&gt;&lt;/State&gt;&lt;Request&gt;&lt;Operation/&gt;&lt;InputData/&gt;&lt;/Request&gt;&lt;/Gateway&gt;
    /// posted to the gateway; the reply is the gateway document that the BtsResponse parsers read.
    /// </summary>
    public class DralaLixStoreAsync
    {
        #region Fields

        private static string _sessionId;
        private static string _lastErrorMsg;
        private readonly string _url;

        #endregion

        #region Constructors

        /// <summary>
        /// A client of the gateway of the current environment.
        /// </summary>
        public DralaLixStoreAsync()
        {
        }

        /// <summary>
        /// A client of the gateway at the given address.
        /// </summary>
        public DralaLixStoreAsync(string url)
        {
            _url = url;
        }

        #endregion

        #region Static Members

        /// <summary>
        /// The message of the last request that failed to reach the gateway, or the store
        /// unavailable message.
        /// </summary>
        public static string GetLastErrorMsg()
        {
            return _lastErrorMsg ?? "store_unavailable".Lookup();
        }

        #endregion

        #region Account

        /// <summary>
        /// Signs the user in to the store; the reply's Registration carries UserNum.
        /// </summary>
        public void Login(string userName, string password, EventHandler<DralaLixRequestCompleteArgs> callback)
        {
            ProcessAsync("Login", callback, new XElement("UserName", userName), new XElement("Password", password));
        }

        /// <summary>
        /// Creates a store account.
        /// </summary>
        public void CreateAccount(string userName, string password, string email, string firstName, string lastName, EventHandler<DralaLixRequestCompleteArgs> callback)
        {
            ProcessAsync("CreateAccount", callback,
                new XElement("UserName", userName), new XElement("Password", password), new XElement("UserEmail", email),
                new XElement("FirstName", firstName), new XElement("LastName", lastName));
        }

        /// <summary>
        /// Asks the store to mail the password of the account with this e-mail address.
        /// </summary>
        public void ForgotPassword(string email, EventHandler<DralaLixRequestCompleteArgs> callback)
        {
            ProcessAsync("ForgotPassword", callback, new XElement("UserEmail", email));
        }

        /// <summary>
        /// Changes the e-mail address and password of an account.
        /// </summary>
        public void UpdateAccount(string userName, string currentPassword, string email, string newPassword, EventHandler<DralaLixRequestCompleteArgs> callback)
        {
            ProcessAsync("UpdateAccount", callback,
                new XElement("UserName", userName), new XElement("Password", currentPassword),
                new XElement("UserEmail", email), new XElement("NewPassword", newPassword));
        }

        #endregion

        #region Cart

        /// <summary>
        /// Reads the cart.
        /// </summary>
        public XDocument DisplayCart()
        {
            return Process("DisplayCart");
        }

        /// <summary>
        /// Adds a quantity of a product to the cart.
        /// </summary>
        public XDocument AddToCart(string isbn, string productTsn, int quantity)
        {
            return Process("AddToCart", new XElement("ISBN", isbn), new XElement("ProductTSN", productTsn), new XElement("Quantity", quantity));
        }

        /// <summary>
        /// Removes a product from the cart.
        /// </summary>
        public XDocument RemoveFromCart(string isbn)
        {
            return Process("RemoveFromCart", new XElement("ISBN", isbn));
        }

        /// <summary>
        /// Sets the quantity of a product of the cart.
        /// </summary>
        public XDocument UpdateCartQuantity(string isbn, int quantity)
        {
            return Process("UpdateCart", new XElement("ISBN", isbn), new XElement("Quantity", quantity));
        }

        /// <summary>
        /// Orders the cart with the stored payment and shipping information.
        /// </summary>
        public XDocument Checkout()
        {
            return Process("Checkout");
        }

        #endregion

        #region Payment and shipping

        /// <summary>
        /// Reads the stored payment information.
        /// </summary>
        public XDocument GetPaymentInfo()
        {
            return Process("GetPaymentInfo");
        }

        /// <summary>
        /// Stores the card and its billing address.
        /// </summary>
        public XDocument UpdatePaymentInfo(CreditCard card)
        {
            var input = card.ToXElements();
            input.Add(new XElement("SecurityCode", card.SecurityCode));
            return Process("UpdatePaymentInfo", input.ToArray());
        }

        /// <summary>
        /// Removes the stored card.
        /// </summary>
        public XDocument ClearPaymentInfo()
        {
            return Process("ClearPaymentInfo");
        }

        /// <summary>
        /// Stores the shipping address and method.
        /// </summary>
        public XDocument UpdateShippingInfo(string name, string address1, string address2, string city, string stateCode, string zip, string phone, string shipMethod, string countryCode)
        {
            return Process("UpdateShippingInfo",
                new XElement("ShipName", name), new XElement("ShipAddress1", address1), new XElement("ShipAddress2", address2),
                new XElement("ShipCity", city), new XElement("ShipState", stateCode), new XElement("ShipZip", zip),
                new XElement("ShipTelephone", phone), new XElement("ShipMethod", shipMethod), new XElement("ShipCountryCode", countryCode));
        }

        /// <summary>
        /// Prices the products with a coupon code.
        /// </summary>
        public XDocument ValidateCoupon(string code, IEnumerable<string> productTsns)
        {
            var input = new List<XElement> { new XElement("CouponCode", code) };
            input.AddRange(productTsns.Select(tsn => new XElement("ProductTSN", tsn)));
            return Process("ValidateCoupon", input.ToArray());
        }

        /// <summary>
        /// Lists the countries the store ships and bills to.
        /// </summary>
        public XDocument GetCountries()
        {
            return Process("GetCountries");
        }

        /// <summary>
        /// Lists the states of a country.
        /// </summary>
        public XDocument GetStates(string countryCode)
        {
            return Process("GetStates", new XElement("CountryCode", countryCode));
        }

        #endregion

        #region Purchase

        /// <summary>
        /// Buys an e-book at once with the stored card; with validateOnly the gateway only checks
        /// that the purchase would go through.
        /// </summary>
        public XDocument BuyNow(Book book, string couponCode, bool validateOnly)
        {
            return Process("BuyNow",
                new XElement("ISBN", book.Isbn), new XElement("ProductTSN", book.ProductTSN),
                new XElement("CouponCode", couponCode), new XElement("ValidateOnly", validateOnly ? "Y" : "N"));
        }

        /// <summary>
        /// Orders the free preview of an e-book.
        /// </summary>
        public XDocument Preview(Book book)
        {
            return Process("Preview", new XElement("ISBN", book.Isbn), new XElement("ProductTSN", book.ProductTSN));
        }

        #endregion

        #region Transport

        /// <summary>
        /// Runs a request on a pool thread and hands the reply and its errors to the callback.
        /// </summary>
        public void ProcessAsync(string operation, EventHandler<DralaLixRequestCompleteArgs> callback, params XElement[] input)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var reply = Process(operation, input);
                if (callback != null)
                {
                    callback(this, CreateArgs(reply));
                }
            });
        }

        /// <summary>
        /// The completion arguments of a reply: the document, its return code and its errors.
        /// </summary>
        public static DralaLixRequestCompleteArgs CreateArgs(XDocument reply)
        {
            var args = new DralaLixRequestCompleteArgs { Reply = reply };
            var response = reply != null && reply.Root != null ? reply.Root.Element("Response") : null;
            if (response != null)
            {
                int code;
                int.TryParse((string)response.Element("ReturnCode"), out code);
                args.ReturnCode = code;
                var errors = response.Descendants("Error").Select(e => new ErrorsError
                {
                    ErrorCode = (string)e.Element("ErrorCode"),
                    ErrorText = (string)e.Element("ErrorText")
                }).ToList();
                args.Errors = new Errors { count = errors.Count.ToString(), Error = errors };
            }
            else
            {
                // No reply: the gateway could not be reached, which is an error, not a success.
                args.Errors = new Errors { count = "1", Error = new List<ErrorsError> { new ErrorsError { ErrorText = GetLastErrorMsg() } } };
            }
            return args;
        }

        /// <summary>
        /// Posts a request and returns the reply, or null when the gateway cannot be reached
        /// (GetLastErrorMsg then tells why). The session of the reply is kept for the next
        /// requests.
        /// </summary>
        public XDocument Process(string operation, params XElement[] input)
        {
            var request = new XDocument(new XElement("Gateway",
                new XElement("State", new XElement("SessionId", _sessionId)),
                new XElement("Request", new XElement("Operation", operation), new XElement("InputData", input))));
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                    client.Encoding = Encoding.UTF8;
                    var text = client.UploadString(_url ?? EnvironmentUrl(), request.ToString());
                    var reply = XDocument.Parse(text);
                    var sessionId = (string)reply.Root.Element("State")?.Element("SessionId");
                    if (!string.IsNullOrEmpty(sessionId))
                    {
                        _sessionId = sessionId;
                        if (_url == null)
                        {
                            SetEnvironmentSession(sessionId);
                        }
                    }
                    return reply;
                }
            }
            catch (Exception e)
            {
                _lastErrorMsg = e.Message;
                return null;
            }
        }

        private static string EnvironmentUrl()
        {
            return TORVALIX.Configuration.Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetStoreProcessRawXmlRequestUrl();
        }

        private static void SetEnvironmentSession(string sessionId)
        {
            TORVALIX.Configuration.Platform.Instance.MirevexServicesUrls.EnvironmentUrls.BTSessionId = sessionId;
        }

        #endregion
    }
}
