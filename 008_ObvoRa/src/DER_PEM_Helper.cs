using System;
using System.IO;
using System.Security.Cryptography;

namespace ObvoRa
{
    /// <summary>
    /// DER codecs for RSA keys: PKCS#1 RSAPrivateKey and X.509 SubjectPublicKeyInfo.
    /// </summary>
    public static class DER_PEM_Helper
    {
        // SEQUENCE { OID 1.2.840.113549.1.1.1 (rsaEncryption), NULL }
        private static readonly byte[] RsaAlgorithmIdentifier =
            { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

        /// <summary>
        /// Decodes a PKCS#1 RSAPrivateKey.
        /// </summary>
        public static RSACryptoServiceProvider DecodeRSAPrivateKey(byte[] der)
        {
            int pos = 0;
            byte[] key = Read(der, ref pos, 0x30);
            pos = 0;
            Read(key, ref pos, 0x02); // version
            var parameters = new RSAParameters { Modulus = ReadInteger(key, ref pos, 0) };
            int size = parameters.Modulus.Length;
            int half = (size + 1) / 2;
            parameters.Exponent = ReadInteger(key, ref pos, 0);
            parameters.D = ReadInteger(key, ref pos, size);
            parameters.P = ReadInteger(key, ref pos, half);
            parameters.Q = ReadInteger(key, ref pos, half);
            parameters.DP = ReadInteger(key, ref pos, half);
            parameters.DQ = ReadInteger(key, ref pos, half);
            parameters.InverseQ = ReadInteger(key, ref pos, half);
            return Import(parameters);
        }

        /// <summary>
        /// Decodes an X.509 SubjectPublicKeyInfo holding an RSA public key.
        /// </summary>
        public static RSACryptoServiceProvider DecodeX509PublicKey(byte[] der)
        {
            int pos = 0;
            byte[] info = Read(der, ref pos, 0x30);
            pos = 0;
            Read(info, ref pos, 0x30); // AlgorithmIdentifier
            byte[] bits = Read(info, ref pos, 0x03);
            pos = 1; // unused-bits count
            byte[] key = Read(bits, ref pos, 0x30);
            pos = 0;
            var parameters = new RSAParameters { Modulus = ReadInteger(key, ref pos, 0) };
            parameters.Exponent = ReadInteger(key, ref pos, 0);
            return Import(parameters);
        }

        /// <summary>
        /// Encodes an RSA public key as an X.509 SubjectPublicKeyInfo.
        /// </summary>
        public static byte[] RSAParametersToX509PublicKey(RSAParameters parameters)
        {
            byte[] key = Write(0x30, WriteInteger(parameters.Modulus), WriteInteger(parameters.Exponent));
            return Write(0x30, RsaAlgorithmIdentifier, Write(0x03, new byte[] { 0 }, key));
        }

        private static RSACryptoServiceProvider Import(RSAParameters parameters)
        {
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(parameters);
            return rsa;
        }

        /// <summary>
        /// Reads one element with the expected tag at pos and returns its contents.
        /// </summary>
        private static byte[] Read(byte[] data, ref int pos, byte tag)
        {
            if (data[pos++] != tag)
            {
                throw new CryptographicException("Unexpected DER element.");
            }
            int length = data[pos++];
            if ((length & 0x80) != 0)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | data[pos++];
                }
            }
            byte[] contents = new byte[length];
            Array.Copy(data, pos, contents, 0, length);
            pos += length;
            return contents;
        }

        /// <summary>
        /// Reads an unsigned INTEGER, left-padded with zeros to size bytes (0: as short as it is).
        /// </summary>
        private static byte[] ReadInteger(byte[] data, ref int pos, int size)
        {
            byte[] value = Read(data, ref pos, 0x02);
            int start = 0;
            while (start < value.Length - 1 && value[start] == 0)
            {
                start++;
            }
            int length = value.Length - start;
            byte[] result = new byte[Math.Max(size, length)];
            Array.Copy(value, start, result, result.Length - length, length);
            return result;
        }

        private static byte[] WriteInteger(byte[] value)
        {
            int start = 0;
            while (start < value.Length - 1 && value[start] == 0)
            {
                start++;
            }
            byte[] prefix = value[start] >= 0x80 ? new byte[] { 0 } : new byte[0];
            byte[] rest = new byte[value.Length - start];
            Array.Copy(value, start, rest, 0, rest.Length);
            return Write(0x02, prefix, rest);
        }

        /// <summary>
        /// Writes one element whose contents are the given parts in order.
        /// </summary>
        private static byte[] Write(byte tag, params byte[][] parts)
        {
            var contents = new MemoryStream();
            foreach (byte[] part in parts)
            {
                contents.Write(part, 0, part.Length);
            }
            var result = new MemoryStream();
            result.WriteByte(tag);
            long length = contents.Length;
            if (length < 0x80)
            {
                result.WriteByte((byte)length);
            }
            else
            {
                int count = length > 0xFFFF ? 3 : length > 0xFF ? 2 : 1;
                result.WriteByte((byte)(0x80 | count));
                for (int i = count - 1; i >= 0; i--)
                {
                    result.WriteByte((byte)(length >> (8 * i)));
                }
            }
            contents.WriteTo(result);
            return result.ToArray();
        }
    }
}
