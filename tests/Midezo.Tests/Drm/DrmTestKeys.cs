using System;
using System.Linq;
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
        internal static readonly RSACryptoServiceProvider Key = Generate();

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

        /// <summary>
        /// PKCS#1 RSAPrivateKey DER of the parameters.
        /// </summary>
        internal static byte[] Pkcs1(RSAParameters p)
        {
            return Der(0x30, Int(new byte[] { 0 }), Int(p.Modulus), Int(p.Exponent), Int(p.D), Int(p.P), Int(p.Q), Int(p.DP), Int(p.DQ), Int(p.InverseQ));
        }

        private static byte[] Int(byte[] value)
        {
            return Der(0x02, value[0] >= 0x80 ? new byte[] { 0 } : new byte[0], value);
        }

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            byte[] body = parts.SelectMany(p => p).ToArray();
            byte[] length = body.Length < 0x80 ? new[] { (byte)body.Length } : new byte[] { 0x82, (byte)(body.Length >> 8), (byte)body.Length };
            return new[] { tag }.Concat(length).Concat(body).ToArray();
        }
    }
}
