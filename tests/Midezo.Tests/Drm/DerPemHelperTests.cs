using System.Security.Cryptography;
using ObvoRa;
using Xunit;

namespace Midezo.Tests.Drm
{
    public class DerPemHelperTests
    {
        [Fact]
        public void PublicKeyRoundTripsThroughX509()
        {
            RSAParameters original;
            lock (DrmTestKeys.Key)
            {
                original = DrmTestKeys.Key.ExportParameters(false);
            }

            byte[] der = DER_PEM_Helper.RSAParametersToX509PublicKey(original);
            RSAParameters decoded = DER_PEM_Helper.DecodeX509PublicKey(der).ExportParameters(false);

            Assert.Equal(original.Modulus, decoded.Modulus);
            Assert.Equal(original.Exponent, decoded.Exponent);
        }

        [Fact]
        public void DecodedPrivateKeyDecryptsForItsPublicKey()
        {
            RSACryptoServiceProvider key;
            byte[] encrypted;
            lock (DrmTestKeys.Key)
            {
                key = DER_PEM_Helper.DecodeRSAPrivateKey(DrmTestKeys.Pkcs1(DrmTestKeys.Key.ExportParameters(true)));
                encrypted = DrmTestKeys.Key.Encrypt("abcd".ConvertToByteArray(), false);
            }

            Assert.Equal("abcd", key.Decrypt(encrypted, false).ConvertToString());
        }
    }
}
