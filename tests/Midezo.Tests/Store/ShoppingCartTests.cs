using System.Linq;
using System.Xml.Linq;
using TORVALIX.Store.Services.DTO;
using Xunit;

namespace Midezo.Tests.Store
{
    public class ShoppingCartTests
    {
        [Fact]
        public void ReadsLinesAndTotalsOfAGatewayCartReply()
        {
            var reply = XDocument.Parse(
                "<Gateway><Response><ReturnCode>0</ReturnCode><OutputData><CartOutput>" +
                "<CartLineOut><PrimaryKey type=\"ISBN\">9780000000001</PrimaryKey><ProductTSN>11</ProductTSN>" +
                "<ProductName>A</ProductName><Quantity>2</Quantity><ProductYourPrice>9.50</ProductYourPrice></CartLineOut>" +
                "<CartLineOut><PrimaryKey type=\"ISBN\">9780000000002</PrimaryKey><ProductTSN>12</ProductTSN>" +
                "<Quantity>1</Quantity><ProductYourPrice>4.00</ProductYourPrice></CartLineOut>" +
                "<Totals><CartSubtotal>23.00</CartSubtotal><CartTax>1.84</CartTax><CartPostage>3.99</CartPostage>" +
                "<CartTotal>28.83</CartTotal></Totals></CartOutput></OutputData></Response></Gateway>");

            var cart = ShoppingCart.FromXElement(reply.Descendants("OutputData").Single());

            var output = cart.Items.ElementAt(0);
            Assert.Equal(new[] { "11", "12" }, output.CartLineOut.Select(l => l.ProductTSN));
            Assert.Equal("ISBN", output.CartLineOut[0].PrimaryKey[0].type);
            Assert.Equal("9780000000001", output.CartLineOut[0].PrimaryKey[0].Value);
            Assert.Equal("2", output.CartLineOut[0].Quantity);
            Assert.Equal("9.50", output.CartLineOut[0].ProductYourPrice[0].Value);
            var totals = output.Totals.ElementAt(0);
            Assert.Equal("23.00", totals.CartSubtotal);
            Assert.Equal("1.84", totals.CartTax);
            Assert.Equal("3.99", totals.CartPostage);
            Assert.Equal("28.83", totals.CartTotal);
        }
    }
}
