using ObvoRa;
using Xunit;

namespace Midezo.Tests.Drm
{
    public class DecryptorTests
    {
        [Fact]
        public void BinaryDataRoundTrips()
        {
            byte[] clear = { 0x00, 0xFF, 0xC3, 0x28, 0x1F, 0x8B };
            var decryptor = new Decryptor(null);

            byte[] encrypted = decryptor.EncryptBytes(clear);

            Assert.NotEqual(clear, encrypted);
            Assert.Equal(clear, decryptor.DecryptBytes(encrypted));
        }
    }
}
