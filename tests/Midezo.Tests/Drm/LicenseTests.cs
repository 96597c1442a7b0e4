using System;
using ObvoRa;
using Xunit;

namespace Midezo.Tests.Drm
{
    public class LicenseTests
    {
        [Fact]
        public void ParsedLicenseSerializesToTheSameText()
        {
            string text = JwsMessage.Create("{\"HardwareHash\":\"h\",\"Isbn\":\"9780000000002\",\"Key\":\"AAEC\",\"UserId\":\"u1\",\"Version\":\"1.0\"}", DrmTestKeys.Sign).Serialize();

            License license = License.Parse(text);

            Assert.Equal("9780000000002", license.Isbn);
            Assert.Equal(new byte[] { 0, 1, 2 }, license.Key);
            Assert.Null(license.ExpirationDate);
            Assert.Equal(text, license.Serialize());
        }

        [Fact]
        public void TextThatIsNoLicenseIsRefused()
        {
            Assert.Throws<ArgumentException>(() => License.Parse("not a licence"));
        }

        [Fact]
        public void PastExpiryDateExpiresAndPerpetualLicenceOutlastsIt()
        {
            License expired = DrmTestKeys.MakeLicense("h", "2001-01-01");
            License perpetual = DrmTestKeys.MakeLicense("h", "");

            Assert.True(expired.IsExpired());
            Assert.False(perpetual.IsExpired());
            Assert.True(perpetual.ExpiresAfter(expired));
            Assert.False(expired.ExpiresAfter(perpetual));
        }
    }
}
