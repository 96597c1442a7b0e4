using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ObvoRa
{
    /// <summary>
    /// Keeps this device's licences and its device key pair under the local application data
    /// folder. A stored licence is handed out only while it is unexpired, bound to this machine
    /// and signed by the licence server. Safe to use from any thread.
    /// </summary>
    public sealed class LicenseStore
    {
        /// <summary>
        /// Hidden value: the app's RSA private key (base64 PKCS#1 DER). Not held in this repository.
        /// </summary>
        internal const string insideRequest = "<APP_PRIVATE_KEY>";

        /// <summary>
        /// Hidden value: the licence server's RSA public key (base64 X.509 DER). Not held in this
        /// repository.
        /// </summary>
        internal const string outsideRequest = "<LICENSE_SERVER_PUBLIC_KEY>";

        /// <summary>
        /// Returns the base64 DER key a hidden value stands for. The hidden values are not in this
        /// repository, so this decodes nothing and reports a placeholder as missing.
        /// </summary>
        internal static string CheckTitle(string request)
        {
            if (request.StartsWith("<"))
            {
                throw new SolmeliaException("The hidden value " + request + " is not in this repository.");
            }
            return request;
        }

        private static readonly Lazy<LicenseStore> instance = new Lazy<LicenseStore>(() => new LicenseStore());

        private readonly object sync = new object();
        private readonly string folder;
        private string hardwareHash;

        private LicenseStore()
        {
            folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObvoRa");
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Gets the one store of this process.
        /// </summary>
        public static LicenseStore Instance
        {
            get { return instance.Value; }
        }

        private string DeviceKeyPath
        {
            get { return Path.Combine(folder, "device.key"); }
        }

        /// <summary>
        /// Computes the hardware hash in the background.
        /// </summary>
        public Task InitAsync()
        {
            return Task.Run(() => GetHardwareHash());
        }

        /// <summary>
        /// Returns the fingerprint of this machine: the same on every call. Taken from WMI where it
        /// is available, else (as under Mono) from the machine name and its network adapters.
        /// </summary>
        public string GetHardwareHash()
        {
            lock (sync)
            {
                if (hardwareHash == null)
                {
                    string id;
                    try
                    {
                        using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
                        {
                            id = string.Join(";", searcher.Get().Cast<ManagementBaseObject>().Select(o => o["UUID"]));
                        }
                    }
                    catch (Exception)
                    {
                        id = Environment.MachineName + ";" + string.Join(";", NetworkInterface.GetAllNetworkInterfaces()
                            .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                            .Select(n => n.GetPhysicalAddress().ToString()).OrderBy(a => a));
                    }
                    using (var sha256 = SHA256.Create())
                    {
                        hardwareHash = sha256.ComputeHash(id.ConvertToByteArray()).EncodeBase64();
                    }
                }
                return hardwareHash;
            }
        }

        /// <summary>
        /// True while this device holds a licence the server granted to it, that is since a licence
        /// request succeeded and until the store is cleared. The device key alone does not count:
        /// every request makes it, also one that is refused.
        /// </summary>
        public bool IsDeviceRegistered()
        {
            lock (sync)
            {
                return Directory.GetFiles(folder, "*.lic").Length > 0;
            }
        }

        /// <summary>
        /// Deletes every stored licence and the device key.
        /// </summary>
        public void ClearStore()
        {
            lock (sync)
            {
                foreach (string file in Directory.GetFiles(folder, "*.lic"))
                {
                    File.Delete(file);
                }
                File.Delete(DeviceKeyPath);
            }
        }

        /// <summary>
        /// Returns the stored licence of the book, or null when there is none that is usable here.
        /// </summary>
        public License GetStoredLicense(string isbn)
        {
            lock (sync)
            {
                string path = LicensePath(isbn);
                if (!File.Exists(path))
                {
                    return null;
                }
                License license = License.Parse(File.ReadAllText(path));
                return Refusal(license) == null ? license : null;
            }
        }

        /// <summary>
        /// Stores a licence from the server, unless the stored one of the same book expires later.
        /// </summary>
        /// <exception cref="SolmeliaException">The licence is not usable on this device.</exception>
        internal void ImportLicense(License license)
        {
            lock (sync)
            {
                string refusal = Refusal(license);
                if (refusal != null)
                {
                    throw new SolmeliaException(refusal);
                }
                License stored = GetStoredLicense(license.Isbn);
                if (stored == null || license.ExpiresAfter(stored))
                {
                    File.WriteAllText(LicensePath(license.Isbn), license.Serialize());
                }
            }
        }

        /// <summary>
        /// Returns the decryptor for the content key of the licence, unwrapped with the device key.
        /// </summary>
        /// <exception cref="SolmeliaException">There is no licence.</exception>
        public Decryptor GetDecryptor(License license)
        {
            if (license == null)
            {
                throw new SolmeliaException("No license.");
            }
            if (license.UsableKey.Length == 0)
            {
                using (var deviceKey = GetDeviceKey())
                {
                    license.UsableKey = deviceKey.Decrypt(license.Key, false);
                }
            }
            return new Decryptor(license.UsableKey.EncodeBase64());
        }

        /// <summary>
        /// Returns the device public key as base64 X.509 DER; the server wraps content keys to it.
        /// </summary>
        internal string GetDevicePublicKey()
        {
            using (var deviceKey = GetDeviceKey())
            {
                return DER_PEM_Helper.RSAParametersToX509PublicKey(deviceKey.ExportParameters(false)).EncodeBase64();
            }
        }

        /// <summary>
        /// Signs data with the app key (RSA PKCS#1 v1.5, SHA-256).
        /// </summary>
        internal byte[] SignDataWithAppKey(byte[] data)
        {
            using (var appKey = DER_PEM_Helper.DecodeRSAPrivateKey(CheckTitle(insideRequest).DecodeBase64()))
            {
                return appKey.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        /// <summary>
        /// Returns why the licence cannot be used on this device, or null when it can.
        /// </summary>
        private string Refusal(License license)
        {
            if (license.IsExpired())
            {
                return "License expired.";
            }
            if (license.HardwareHash != GetHardwareHash())
            {
                return "License is for another device.";
            }
            string serverKey;
            try
            {
                serverKey = CheckTitle(outsideRequest);
            }
            catch (SolmeliaException ex)
            {
                return ex.Message;
            }
            return license.ValidateSignature(serverKey) ? null : "License signature is not valid.";
        }

        private string LicensePath(string isbn)
        {
            return Path.Combine(folder, isbn + ".lic");
        }

        /// <summary>
        /// Returns the device key pair, generated and kept (protected for the current user) on
        /// first use.
        /// </summary>
        private RSACryptoServiceProvider GetDeviceKey()
        {
            lock (sync)
            {
                var deviceKey = new RSACryptoServiceProvider(2048);
                if (File.Exists(DeviceKeyPath))
                {
                    deviceKey.FromXmlString(ProtectedData.Unprotect(File.ReadAllBytes(DeviceKeyPath), null, DataProtectionScope.CurrentUser).ConvertToString());
                }
                else
                {
                    File.WriteAllBytes(DeviceKeyPath, ProtectedData.Protect(deviceKey.ToXmlString(true).ConvertToByteArray(), null, DataProtectionScope.CurrentUser));
                }
                return deviceKey;
            }
        }
    }
}
