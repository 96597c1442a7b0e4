using System;
using System.ComponentModel;
using System.Security.Principal;
using TORVALIX.Security;

namespace TORVALIX.Models.Primitives
{
    /// <summary>
    /// Signs the library patron in and out and manages the store account.
    /// </summary>
    public interface IAuthenticationModel : INotifyPropertyChanged
    {
        /// <summary>Occurs when a sign-in ends.</summary>
        event EventHandler<LoginEventArgs> LoginCompleted;

        /// <summary>Occurs when the user has signed out.</summary>
        event EventHandler LogoutCompleted;

        /// <summary>Occurs when a forgotten-password request ends.</summary>
        event EventHandler<EmailPasswordEventArgs> EmailPasswordCompleted;

        /// <summary>Occurs when a password change ends.</summary>
        event EventHandler<ChangePasswordEventArgs> ChangePasswordCompleted;

        /// <summary>Gets the session token.</summary>
        string SessionToken { get; }

        /// <summary>Gets the signed-in principal.</summary>
        IPrincipal Principal { get; }

        /// <summary>Gets the current user.</summary>
        ApplicationUser CurrentUser { get; }

        /// <summary>Gets whether the user is signed in to the book vault.</summary>
        bool IsAuthenticated { get; }

        /// <summary>Gets whether saved credentials allow an automatic sign-in.</summary>
        bool HasCredentials { get; }

        /// <summary>Gets whether a sign-in is running.</summary>
        bool IsLogginIn { get; }

        /// <summary>Creates a store account for the user and signs in.</summary>
        void CreateAccount(ApplicationUser user);

        /// <summary>Asks the store to e-mail a forgotten password.</summary>
        void EmailPassword(string email);

        /// <summary>Changes the current user's password.</summary>
        void ChangePassword(string currentPassword, string newPassword);

        /// <summary>Signs the user in.</summary>
        void Login(ApplicationUser user);

        /// <summary>Signs in in the background with the saved credentials.</summary>
        void LoginAsync();

        /// <summary>Signs the user out.</summary>
        void Logout();
    }
}
