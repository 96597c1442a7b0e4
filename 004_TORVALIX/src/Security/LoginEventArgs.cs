using System;
using TORVALIX.Models;

namespace TORVALIX.Security
{
    /// <summary>
    /// This class contains the event arguments for a finished sign-in.
    /// </summary>
    public class LoginEventArgs : EventArgs
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginEventArgs"/> class.
        /// </summary>
        public LoginEventArgs(bool success, string message, LoginStates state, object error)
        {
            Success = success;
            Message = message;
            State = state;
            Error = error;
        }

        #endregion

        #region Properties

        /// <summary>Gets whether the user is signed in.</summary>
        public bool Success { get; private set; }

        /// <summary>Gets the message of the attempt.</summary>
        public string Message { get; private set; }

        /// <summary>Gets the state of the credentials.</summary>
        public LoginStates State { get; private set; }

        /// <summary>Gets the error, if any.</summary>
        public object Error { get; private set; }

        /// <summary>Gets or sets the user that signed in.</summary>
        public ApplicationUser User { get; set; }

        #endregion
    }
}
