using System.Globalization;
using TORVALIX.Globalization;
using Xunit;

namespace Midezo.Tests.Globalization
{
    public class CurrencyToCountryConverterTests
    {
        [Fact]
        public void CurrencyGivesTheCountryItsCodeNames()
        {
            var converter = new CurrencyToCountryConverter();
            Assert.Equal("US", converter.GetCountryCode("USD"));
            Assert.Equal("GB", converter.GetCountryCode("gbp"));
        }

        [Fact]
        public void SharedCurrencyGivesARegionThatUsesIt()
        {
            string code = new CurrencyToCountryConverter().GetCountryCode("EUR");
            Assert.NotNull(code);
            Assert.Equal("EUR", new RegionInfo(code).ISOCurrencySymbol);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("QQQ")]
        public void EmptyOrUnknownCurrencyGivesNull(string currency)
        {
            Assert.Null(new CurrencyToCountryConverter().GetCountryCode(currency));
        }
    }
}
