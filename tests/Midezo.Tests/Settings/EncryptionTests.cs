using TORVALIX.Security.Cryptography;
using Xunit;

namespace Midezo.Tests.Settings
{
    /// <summary>
    /// The saved password is kept as a 16-character key followed by the symmetric cipher text.
    /// </summary>
    public class EncryptionTests
    {
        [Fact]
        public void SymmetricCipherRoundTripsWithItsKey()
        {
            string key = Encryption.CreateSymKey();
            string cipher = Encryption.SymEncrypt("s3cret pässword", key);

            Assert.Equal(16, key.Length);
            Assert.NotEqual("s3cret pässword", cipher);
            Assert.Equal("s3cret pässword", Encryption.SymDecrypt(cipher, key));
        }
    }
}
