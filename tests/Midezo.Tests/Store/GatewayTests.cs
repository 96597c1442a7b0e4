using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using StandIns.Servers;
using TORVALIX.Store.Services.Async;
using TORVALIX.Store.Services.DTO;
using Xunit;

namespace Midezo.Tests.Store
{
    /// <summary>
    /// The store gateway client (the calls StoreModel makes for the cart, checkout and coupons)
    /// against the stand-in gateway. StoreModel, the BtsResponse parsers and CreditCard touch WPF
    /// types (Platform, UserSettings, the card rules) and cannot load under Mono, so replies are
    /// read through CreateArgs and ShoppingCart here.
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

        [Fact]
        public void TwoBooksInTheCartReadAsTwoLinesAndRemovingOneLeavesTheOther()
        {
            using (var server = new StandInServer())
            {
                server.Start();
                var gateway = SignUp(server, "cart@example.com");

                gateway.AddToCart("9780000000011", "9780000000011", 1);
                var lines = Cart(gateway.AddToCart("9780000000073", "9780000000073", 1)).CartLineOut;
                Assert.Equal(2, lines.Select(l => l.ProductBTKey).Distinct().Count());

                var left = Cart(gateway.RemoveFromCart("9780000000011")).CartLineOut.Single();
                Assert.Equal("9780000000073", left.PrimaryKey.Single(k => k.type == "ISBN").Value);
            }
        }

        [Fact]
        public void CheckoutIsRefusedUnpaid()
        {
            using (var server = new StandInServer())
            {
                server.Start();
                var gateway = SignUp(server, "buyer@example.com");
                gateway.Process("UpdatePaymentInfo", new XElement("AccountNumber", "4111111111111111"), new XElement("ExpirationMonth", 12));
                gateway.AddToCart("9780000000073", "9780000000073", 1);

                var refusal = DralaLixStoreAsync.CreateArgs(gateway.Checkout());
                Assert.NotEqual(0, refusal.ReturnCode);
                Assert.Equal(new[] { "806" }, refusal.Errors.Error.Select(e => e.ErrorCode));
            }
        }

        [Fact]
        public void CouponPricesAndAnUnknownCodeIsRefused()
        {
            using (var server = new StandInServer())
            {
                server.Start();
                var gateway = SignUp(server, "promo@example.com");

                var valid = gateway.ValidateCoupon("SAVE10", new[] { "9780000000035" });
                Assert.Empty(DralaLixStoreAsync.CreateArgs(valid).Errors.Error);
                Assert.True((double)valid.Descendants("Coupon").Single().Element("PromoSavings") > 0);
                Assert.Equal(new[] { "850" }, DralaLixStoreAsync.CreateArgs(gateway.ValidateCoupon("NOPE", new[] { "9780000000035" })).Errors.Error.Select(e => e.ErrorCode));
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
    }
}
