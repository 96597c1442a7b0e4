/*
 * Keeps one shared set of login credentials in the static Credentials field and persists it per
 * user. The plain user name and password are not serialized; only their encrypted byte arrays are.
 * So Encrypt must run before serializing, and Decrypt must run after deserializing.
 * SaveCredentials and LoadCredentials wrap those steps. Encryption uses Windows DPAPI for the
 * current user, and decryption falls back to RC2 with static key material. Every error is logged,
 * never thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TORVALIX.Configuration;
using TORVALIX.Diagnostics;
using TORVALIX.IO;

namespace TORVALIX.Security
{
    [Serializable()]
    public class CredentialsHelper
    {
        /// <summary>
        /// Replaced on each LoadCredentials call; SaveCredentials writes whatever instance it
        /// holds.
        /// </summary>
        [NonSerialized()]
        public static CredentialsHelper Credentials;

        // key and IV of credentials written by earlier versions
        private static readonly byte[] KeyPlaceholder = new byte[8];
        private static readonly byte[] IvPlaceholder = new byte[8];

        [NonSerialized()]
        private string userName = string.Empty;
        /// <summary>
        /// Holds DPAPI output; starts empty so Decrypt skips the field when nothing was ever
        /// encrypted.
        /// </summary>
        private byte[] savedUserName = new byte[0];

        [NonSerialized()]
        private string password = string.Empty;
        private byte[] savedPassword = new byte[0];

        public string Username
        {
            set { userName = value; }
            get { return userName; }
        }

        public string Password
        {
            set { password = value; }
            get { return password; }
        }

        /// <summary>
        /// Encrypt login information for non-volititle storage.
        /// </summary>
        public void Encrypt()
        {
            // Both values must be present; otherwise the saved buffers keep their previous
            // contents.
            if ((!String.IsNullOrEmpty(userName)) && (!String.IsNullOrEmpty(password)))
            {
                EncryptBlock(userName, ref savedUserName);
                EncryptBlock(password, ref savedPassword);
            }
        }

        private void EncryptBlock(string input, ref byte[] outputBuffer)
        {
            try
            {
                var buffer = Encoding.UTF8.GetBytes(input);
                // CurrentUser scope means only the same Windows account can unprotect the bytes;
                // no extra entropy is used.
                outputBuffer = ProtectedData.Protect(buffer, null, DataProtectionScope.CurrentUser);
            }
            catch (Exception ex)
            {
                LogHelper.WriteToLog(ex);
                // An empty buffer makes Decrypt skip this field later instead of failing.
                outputBuffer = new byte[0];
            }
        }

        /// <summary>
        /// Decrypt encrypted login credentials.
        /// </summary>
        public void Decrypt()
        {
            if (savedUserName.Length > 0)
            {
                DecryptBlock(savedUserName, ref userName);
            }

            if (savedPassword.Length > 0)
            {
                DecryptBlock(savedPassword, ref password);
            }
        }

        private void DecryptBlock(byte[] inputBuffer, ref String output)
        {
            try
            {
                byte[] buffer;
                try
                {
                    // DPAPI is tried first; only a CryptographicException triggers the RC2
                    // fallback.
                    buffer = ProtectedData.Unprotect(inputBuffer, null, DataProtectionScope.CurrentUser);
                }
                catch (CryptographicException)
                {
                    // credentials written by earlier versions
                    RC2 cryptoProvider = RC2.Create();
                    var writer = cryptoProvider.CreateDecryptor(KeyPlaceholder, IvPlaceholder);
                    buffer = writer.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);
                }
                // UTF-8 mirrors the encoding used in EncryptBlock.
                output = Encoding.UTF8.GetString(buffer);
            }
            catch (Exception ex)
            {
                LogHelper.WriteToLog(ex);
                // If both decryption paths fail, the field becomes empty rather than keeping a
                // partial value.
                output = string.Empty;
            }
        }

        /// <summary>
        /// Load the login credentials from non-volitle storage.
        /// </summary>
        public static void LoadCredentials(string userName)
        {
            try
            {
                // A null name becomes empty, so the file is read from directly under the working
                // directory.
                if (userName == null)
                {
                    userName = string.Empty;
                }

                // The as cast yields null for an object of another type, which falls through to a
                // fresh empty instance.
                Credentials = CacheHelper.DeserializeObject(UserSettings.WorkingDirectory + userName + "\\" + "Credentials") as CredentialsHelper;

                if (Credentials == null)
                {
                    Credentials = new CredentialsHelper();
                    Credentials.Username = string.Empty;
                    Credentials.Password = string.Empty;
                }
                else
                {
                    Credentials.Decrypt();
                    // Decrypt leaves fields untouched when their buffer is empty, so they may be
                    // null here; both end up as empty strings.
                    if (string.IsNullOrEmpty(Credentials.Username))
                    {
                        Credentials.Username = string.Empty;
                    }

                    if (String.IsNullOrEmpty(Credentials.Password))
                    {
                        Credentials.Password = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // If the exception occurs before the assignment, Credentials keeps whatever
                // instance it held before.
                LogHelper.WriteToLog(ex);
            }
        }

        /// <summary>
        /// Save the credentials to non-volatile storage;
        /// </summary>
        public static void SaveCredentials(string userName)
        {
            try
            {
                // Nothing is written unless both values are non-empty, so an empty login never
                // overwrites a stored file.
                if ((Credentials != null)
                    && (!string.IsNullOrEmpty(Credentials.Username)
                    && (!String.IsNullOrEmpty(Credentials.Password))))
                {
                    // Must precede serialization, since only the encrypted arrays are written.
                    Credentials.Encrypt();
                    // write to user's folder.

                    CacheHelper.SerializeObject(Credentials, UserSettings.WorkingDirectory + "\\" + userName + "\\" + "Credentials");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteToLog(ex);
            }
        }
    }
}
