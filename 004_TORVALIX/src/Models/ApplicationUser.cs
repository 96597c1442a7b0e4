using System.Security.Principal;

namespace TORVALIX.Models
{
    /// <summary>
    /// A library patron's credentials, the identity of the signed-in principal. UserSettings
    /// derives from it, so the saved settings can serve as the current user.
    /// </summary>
    public class ApplicationUser : IIdentity
    {
        /// <summary>
        /// The user that stands while nobody is signed in.
        /// </summary>
        public static readonly ApplicationUser Empty = new ApplicationUser();

        /// <summary>Gets or sets the library card number or user name.</summary>
        public virtual string Username { get; set; }

        /// <summary>Gets or sets the password or PIN.</summary>
        public virtual string Password { get; set; }

        /// <summary>Gets or sets the library the user belongs to.</summary>
        public virtual string LibraryId { get; set; }

        /// <summary>Gets the user name.</summary>
        public string Name
        {
            get { return Username; }
        }

        /// <summary>Gets the kind of sign-in: the book vault.</summary>
        public string AuthenticationType
        {
            get { return "BookVault"; }
        }

        /// <summary>
        /// Gets whether the identity names a user. The authentication model sets a principal
        /// only for a user that signed in.
        /// </summary>
        public bool IsAuthenticated
        {
            get { return !string.IsNullOrEmpty(Username); }
        }
    }
}
