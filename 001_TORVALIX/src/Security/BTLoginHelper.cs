/*
 * Logs a patron in to BookVault in a fixed chain. The vendor service authenticates the library,
 * then the patron, and returns a user id. That id is hashed with the store id and sent to
 * BookVault with the store id. On success the user name, token and an absolute expiry are stored.
 * Every failure sets LoggedOut and surfaces as a LoginException.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TORVALIX.Configuration;
using TORVALIX.Models;

namespace TORVALIX.Security
{
    public class BTLoginHelper : LoginHelper
    {
        public override void LoginBV(string username, string password, string libraryId, string siteKey,
            IBookVaultSettings bookVaultSettings)
        {
            // Set before the try so observers see LoggingIn; every exit below sets LoggedIn or
            // LoggedOut.
            LoginState = LoginState.LoggingIn;
            try
            {
                var vendor = new MidezoVendorClient(bookVaultSettings.MidezoVendorUrl);

                var vendorKey = vendor.AuthenticateVendor(libraryId);

                // The vendor key from the library step is required here, so the two calls cannot
                // be reordered.
                var userId = vendor.AuthenticatePatron(username, password, libraryId, vendorKey);

                // The BookVault password is derived from the vendor user id and store id, not from
                // the patron's own password.
                var passwordHash = CreatePasswordHash(userId, Platform.Instance.StoreID.ToString());

                var bv = new BookVault {Url = bookVaultSettings.BookVaultUrl};

                var loginResult = bv.Login(userId, passwordHash, Platform.Instance.StoreID);
                // 200 is the only success code; 203 gets a localized invalid-user message, any
                // other code passes BookVault's message through.
                if (loginResult.ReturnCode == 200)
                {
                    UserName = username;
                    Token = loginResult.Token;
                    // The returned timeout is in seconds, so 3600 gives an expiry one hour from
                    // now in local time.
                    Timeout = DateTime.Now + TimeSpan.FromSeconds(loginResult.Timeout);
                    LoginState = LoginState.LoggedIn;
                }
                else
                {
                    if (loginResult.ReturnCode == 203)
                    {
                        LoginState = LoginState.LoggedOut;
                        throw new LoginException(LoginErrorType.Default,
                            string.Format(LocalStringExtension.Lookup("Invalid_Midezo_user_id")));
                    }

                    LoginState = LoginState.LoggedOut;
                    throw new LoginException(LoginErrorType.Default, "BookVault: " + loginResult.Message);
                }
            }
            catch (Exception ex)
            {
                LoginState = LoginState.LoggedOut;
                // Rethrown unchanged so the messages built above are not wrapped again as a
                // generic error.
                if (ex is LoginException)
                    throw;
                // The vendor API answers 403 for a wrong card number or PIN.
                if (ex is UnauthorizedAccessException)
                    throw new LoginException(LoginErrorType.BV_InvalidCredentials, ex.Message, ex);

                throw new LoginException(LoginErrorType.Default,
                    string.Format(LocalStringExtension.Lookup("bookvault_login_error"), ex.Message), ex);
            }
        }

        /// <summary>
        /// Lowercases both inputs so their casing never changes the hash, appends a fixed suffix,
        /// and Base64-encodes the 32-byte SHA-256 digest into 44 characters.
        /// </summary>
        private static string CreatePasswordHash(string userId, string siteId)
        {
            var passwordRaw = Encoding.UTF8.GetBytes(userId.ToLower() + siteId.ToLower() + "<password-hash-salt>");
            var sha256 = new SHA256Managed();
            var passwordHash = sha256.ComputeHash(passwordRaw);

            return Convert.ToBase64String(passwordHash);
        }
    }
}
