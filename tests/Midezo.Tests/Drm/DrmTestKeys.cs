using System;
using System.Security.Cryptography;
using ObvoRa;

namespace Midezo.Tests.Drm
{
    /// <summary>
    /// Licences and keys made by the tests themselves.
    /// </summary>
    internal static class DrmTestKeys
    {
        /// <summary>
        /// Generated once; test classes run in parallel, so every use locks it.
        /// </summary>
        private static readonly RSACryptoServiceProvider Key = Generate();

        internal static byte[] Sign(byte[] data)
        {
            lock (Key)
            {
                return Key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        internal static bool Verify(byte[] data, byte[] signature)
        {
            lock (Key)
            {
                return Key.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        private static RSACryptoServiceProvider Generate()
        {
            var key = new RSACryptoServiceProvider(1024);
            key.ExportParameters(true);
            return key;
        }

        /// <summary>
        /// A licence signed with the test key (never the server's).
        /// </summary>
        internal static License MakeLicense(string hardwareHash, string expirationDate)
        {
            string message = "{\"HardwareHash\":\"" + hardwareHash + "\",\"Isbn\":\"9780000000002\",\"Key\":\"" +
                Convert.ToBase64String(new byte[32]) + "\",\"UserId\":\"u1\",\"Version\":\"1.0\",\"ExpirationDate\":\"" + expirationDate + "\"}";
            return License.Parse(JwsMessage.Create(message, Sign).Serialize());
        }
    }
}
