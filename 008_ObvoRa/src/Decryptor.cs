using System.IO;
using System.Security.Cryptography;

namespace ObvoRa
{
    public sealed class Decryptor
    {
        private string InitializationVector
        {
            get;
            set;
        }

        private string Key
        {
            get;
            set;
        }

        internal Decryptor(string key)
        {
            InitializationVector = IV;
            Key = key;

        }

        public byte[] DecryptBytes(byte[] cipherText)
        {
            byte[] decryptedBytes = null;

            using (AesCryptoServiceProvider aesEncryption = new AesCryptoServiceProvider())
            {
                aesEncryption.Padding = PaddingMode.PKCS7;
                aesEncryption.Mode = CipherMode.CBC;
                aesEncryption.KeySize = 256;
                aesEncryption.Key = TransportExtensions.DecodeBase64(Key);
                aesEncryption.IV = TransportExtensions.DecodeBase64(InitializationVector);

                ICryptoTransform encTransform = aesEncryption.CreateDecryptor(aesEncryption.Key, aesEncryption.IV);

                using (var msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, encTransform, CryptoStreamMode.Read))
                    {
                        using (BinaryReader srDecrypt = new BinaryReader(csDecrypt))
                        {
                            using (var ms = new MemoryStream())
                            {
                                byte[] data = new byte[4096];
                                int read;

                                while ((read = srDecrypt.Read(data, 0, data.Length)) != 0)
                                {
                                    ms.Write(data, 0, read);
                                }

                                decryptedBytes = ms.ToArray();
                            }
                        }
                    }
                }
            }
            return decryptedBytes;
        }

        public byte[] EncryptBytes(byte[] clearData)
        {

            byte[] encryptedBytes = null;

            using (AesCryptoServiceProvider aesEncryption = new AesCryptoServiceProvider())
            {
                Key = TransportExtensions.EncodeBase64(aesEncryption.Key);
                InitializationVector = TransportExtensions.EncodeBase64(aesEncryption.IV);

                ICryptoTransform encTransform = aesEncryption.CreateEncryptor(aesEncryption.Key, aesEncryption.IV);

                // now use CreateEncryptor on the AesCryptoServiceProvider object
                using (var msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encTransform, CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(clearData, 0, clearData.Length);
                        csEncrypt.FlushFinalBlock();
                        encryptedBytes = msEncrypt.ToArray();
                    }
                }
            }
            return encryptedBytes;
        }

        private static readonly string IV = "ZmVkY2JhMDk4NzY1NDMyMQ==";
    }
}
