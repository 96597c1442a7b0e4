using System;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;
using System.Windows.Forms;

namespace ObvoRa
{
    public static class MainClassTest
    {
        [STAThread]
        public static void Main(String[] args)
        {
            LicenseStore store = LicenseStore.Instance;

            String insideReq = LicenseStore.CheckTitle(LicenseStore.insideRequest);
            RSACryptoServiceProvider insideKey = DER_PEM_Helper.DecodeRSAPrivateKey(TransportExtensions.DecodeBase64(insideReq));
            insideKey.ToXmlString(true);

            /* test inside request key pair */
            byte[] encryptedInside = insideKey.Encrypt(TransportExtensions.ConvertToByteArray("abcd"), false);
            byte[] decryptedInside = insideKey.Decrypt(encryptedInside, false);
            TransportExtensions.ConvertToString(decryptedInside);
            insideKey.ExportParameters(true);
            /* end inside */

            String outsideReq = LicenseStore.CheckTitle(LicenseStore.outsideRequest);
            RSACryptoServiceProvider outsideKey = DER_PEM_Helper.DecodeX509PublicKey(TransportExtensions.DecodeBase64(outsideReq));
            outsideKey.ToXmlString(false);
            byte[] temp = DER_PEM_Helper.RSAParametersToX509PublicKey(outsideKey.ExportParameters(false));
            String stuff = TransportExtensions.EncodeBase64(temp);
            RSACryptoServiceProvider outsideKey2 = DER_PEM_Helper.DecodeX509PublicKey(TransportExtensions.DecodeBase64(stuff));
            outsideKey2.ToXmlString(false);

            /* test shared key */
            Decryptor d = new Decryptor(null);
            String msg = "abcd";
            byte[] encrypted = d.EncryptBytes(TransportExtensions.ConvertToByteArray(msg));
            byte[] decrypted = d.DecryptBytes(encrypted);
            TransportExtensions.ConvertToString(decrypted);
            /* end shared key */

            int numOfIterations = 10;
            store.InitAsync();
            String[] hwHashList = new String[numOfIterations];
            for (int k = 0; k < numOfIterations; k++)
            {
                hwHashList[k] = store.GetHardwareHash();
            }
        }
    }
}
