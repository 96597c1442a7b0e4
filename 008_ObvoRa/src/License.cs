using System;
using System.ComponentModel;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace ObvoRa
{
    public sealed class License
    {
        private License()
        {

        }

        public DateTime Timestamp
        {
            get;
            private set;
        }

        public DateTime? ExpirationDate
        {
            get;
            private set;
        }

        public string UserId
        {
            get;
            private set;
        }

        public string Isbn
        {
            get;
            private set;
        }

        public string Version
        {
            get;
            private set;
        }

        internal string HardwareHash
        {
            get;
            private set;
        }

        internal byte[] Key
        {
            get;
            private set;
        }

        internal byte[] UsableKey
        {
            get;
            set;
        }

        private JwsMessage LicenseData
        {
            get;
            set;
        }

        internal static License Parse(string licenseData) {
            JwsMessage jws;

            var succeeded = JwsMessage.TryParse(licenseData, out jws);

            if (!succeeded) {
                throw new ArgumentException("Invalid license", nameof(licenseData));
            }

            try {

                var lic = new License();
                lic.LicenseData = jws;

                var licFileLicense = JObject.Parse(jws.Message);

                lic.HardwareHash = (string)licFileLicense["HardwareHash"];
                lic.Isbn = (string)licFileLicense["Isbn"];
                lic.Key = Convert.FromBase64String((string)licFileLicense["Key"]);
                lic.UsableKey = new byte[0];
                lic.Timestamp = DateTime.UtcNow;
                lic.UserId = (string)licFileLicense["UserId"];
                lic.Version = (string)licFileLicense["Version"];
                lic.ExpirationDate = null;
                if (licFileLicense.Property("ExpirationDate") != null) {
                    string expDateString = licFileLicense["ExpirationDate"] + "";
                    if (expDateString != null && !expDateString.Equals(string.Empty)) {
                        lic.ExpirationDate = DateTime.Parse(expDateString);
                    }
                }
                return lic;
            }
            catch (Exception ex) {
                throw new SolmeliaException("Invalid license", ex);
            }
        }

        internal String Serialize() {
            return LicenseData.Serialize();
        }

        /// <summary>
        /// Validate the signature of the license.  Returns true if the
        /// signature is valid.
        /// </summary>
        internal bool ValidateSignature(string serverPublicKeyDER) {
            try {
                byte[] sha256Hash;

                using (var sha256 = SHA256.Create()) {
                    sha256Hash = sha256.ComputeHash(LicenseData.GetPayload());
                }

                var verifier = DER_PEM_Helper.DecodeX509PublicKey(TransportExtensions.DecodeBase64(serverPublicKeyDER));

                // create formatter and verify
                RSAPKCS1SignatureDeformatter rsaFormatter = new RSAPKCS1SignatureDeformatter(verifier);
                rsaFormatter.SetHashAlgorithm("SHA256");

                return rsaFormatter.VerifySignature(sha256Hash, LicenseData.Signature);
            }
            catch {
                return false;
            }
        }

        internal DateTime DateTimeFromString(string val) {
            string[] split = val.Split(' ');
            string[] dateStr = split[0].Split('/');
            string[] timeStr = split[1].Split(':');
            DateTime now = new DateTime(Convert.ToInt32(dateStr[2]), Convert.ToInt32(dateStr[0]), Convert.ToInt32(dateStr[1]), Convert.ToInt32(timeStr[0]), Convert.ToInt32(timeStr[1]), Convert.ToInt32(timeStr[2]));
            return now;
        }

        public bool IsExpired() {
            if (ExpirationDate != null) {
                if (ExpirationDate.Value.CompareTo(DateTime.Now) < 0) {
                    return true;
                }
                else {
                    return false;
                }
            }
            else {
                return false;
            }
        }

        public bool ExpiresAfter(License license) {
            if (ExpirationDate == null || ExpirationDate.Value.CompareTo(license.ExpirationDate ?? DateTime.MaxValue) >= 0) {
                return true;
            }
            return false;
        }
    }
}
