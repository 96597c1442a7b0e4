using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using StandIns.Servers;
using TORVALIX.Data;
using TORVALIX.Store.Services.Async;
using TORVALIX.Store.Services.DTO;
using Xunit;

namespace Midezo.Tests.Store
{
    /// <summary>
    /// The store gateway client (the calls StoreModel makes for the cart, checkout, coupons and
    /// purchase, and AuthenticationModel's account calls) against the stand-in gateway. StoreModel,
    /// the BtsResponse parsers and CreditCard touch WPF types (Platform, UserSettings, the card
    /// rules) and cannot load under Mono, so replies are read through CreateArgs here.
    /// </summary>
    public class GatewayTests
    {
        private static DralaLixStoreAsync SignUp(StandInServer server, string user)
        {
            var gateway = new DralaLixStoreAsync(server.BaseUrl + "Store.svc/processxml");
            var done = new ManualResetEvent(false);
            DralaLixRequestCompleteArgs args = null;
            gateway.CreateAccount(user, "pw", user, "First", "Last", (s, e) => { args = e; done.Set(); });
            Assert.True(done.WaitOne(10000));
            Assert.Equal(0, args.ReturnCode);
            return gateway;
        }

        private static OutputDataCartOutput Cart(XDocument reply)
        {
            return ShoppingCart.FromXElement(reply.Descendants("OutputData").Single()).Items.Single();
        }

        private static string[] ErrorCodes(XDocument reply)
        {
            return DralaLixStoreAsync.CreateArgs(reply).Errors.Error.Select(e => e.ErrorCode).ToArray();
        }

        [Fact]
        public void CartAddChangeQuantityAndRemoveKeepTotals()
        {
            using (var server = new StandInServer())
            {
                server.Start();
                var gateway = SignUp(server, "cart@example.com");

                gateway.AddToCart("9780000000011", "9780000000011", 1);
                var cart = Cart(gateway.UpdateCartQuantity("9780000000011", 3));
                Assert.Equal("3", cart.CartLineOut.Single().Quantity);
                var totals = cart.Totals.Single();
                Assert.Equal("29.97", totals.CartSubtotal);
                Assert.Equal("2.40", totals.CartTax);
                Assert.Equal("36.36", totals.CartTotal);

                cart = Cart(gateway.RemoveFromCart("9780000000011"));
                Assert.True(cart.CartLineOut == null || cart.CartLineOut.Length == 0);
                Assert.Equal("0.00", cart.Totals.Single().CartTotal);
            }
        }

        [Fact]
        public void CheckoutAndPurchaseAreRefusedUntilTheAccountIsPaid()
        {
            using (var server = new StandInServer())
            {
                server.Start();
                var gateway = SignUp(server, "buyer@example.com");
                var book = new Book { Isbn = "9780000000028", ProductTSN = "9780000000028" };

                Assert.Equal(new[] { "903" }, ErrorCodes(gateway.BuyNow(book, null, false)));   // no card on file
                gateway.Process("UpdatePaymentInfo", new XElement("AccountNumber", "4111111111111111"), new XElement("ExpirationMonth", 12));
                gateway.AddToCart(book.Isbn, book.ProductTSN, 1);

                Assert.Equal(new[] { "806" }, ErrorCodes(gateway.Checkout()));
                Assert.Equal(new[] { "806" }, ErrorCodes(gateway.BuyNow(book, null, false)));

                server.Data.Accounts["buyer@example.com"].IsPaid = true;
                Assert.Equal(0, DralaLixStoreAsync.CreateArgs(gateway.BuyNow(book, null, false)).ReturnCode);
                Assert.Equal(new[] { "827" }, ErrorCodes(gateway.BuyNow(book, null, false)));
            }
        }

        [Fact]
        public void CouponPricesTheProductsAndAnUnknownCodeIsRefused()
        {
            using (var server = new StandInServer())
            {
                server.Start();
                var gateway = SignUp(server, "promo@example.com");

                var coupon = gateway.ValidateCoupon("SAVE10", new[] { "9780000000035" }).Descendants("Coupon").Single();
                Assert.Equal(1.5, (double)coupon.Element("PromoSavings"));
                Assert.Equal(13.5, (double)coupon.Element("CartTotal"));
                Assert.Equal(new[] { "850" }, ErrorCodes(gateway.ValidateCoupon("NOPE", new[] { "9780000000035" })));
            }
        }

        [Fact]
        public void UnreachableStoreIsAnErrorNotASentPassword()
        {
            var done = new ManualResetEvent(false);
            DralaLixRequestCompleteArgs args = null;
            new DralaLixStoreAsync("http://localhost:1/Store.svc/processxml").ForgotPassword("a@example.com", (s, e) => { args = e; done.Set(); });
            Assert.True(done.WaitOne(10000));
            Assert.NotEqual("0", args.Errors.count);
        }

        [Fact]
        public void StatesOfACountryAndSignInErrors()
        {
            using (var server = new StandInServer())
            {
                server.Start();
                var gateway = new DralaLixStoreAsync(server.BaseUrl + "Store.svc/processxml");

                Assert.Contains(Countries.FromXElements(gateway.GetCountries()), c => c.CountryCode == "CA");
                Assert.Equal(new[] { "ON", "QC" }, CountryStates.FromXElements(gateway.GetStates("CA"), "CA").Select(s => s.StateCode));
                var notSignedIn = DralaLixStoreAsync.CreateArgs(gateway.DisplayCart());
                Assert.Equal(100, notSignedIn.ReturnCode);
                Assert.Equal("134", notSignedIn.Errors.Error.Single().ErrorCode);

                SignUp(server, "taken@example.com");
                var done = new ManualResetEvent(false);
                DralaLixRequestCompleteArgs args = null;
                gateway.CreateAccount("taken@example.com", "pw", "taken@example.com", "F", "L", (s, e) => { args = e; done.Set(); });
                Assert.True(done.WaitOne(10000));
                Assert.Equal("316", args.Errors.Error.Single().ErrorCode);
            }
        }
    }
}
