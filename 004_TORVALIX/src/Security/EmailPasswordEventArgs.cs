using System;

namespace TORVALIX.Security
{
    /// <summary>
    /// This class contains the event arguments for an email password event.
    /// </summary>
    public class EmailPasswordEventArgs : EventArgs
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the EmailPasswordEventArgs class.
        /// </summary>
        public EmailPasswordEventArgs()
        {
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets the email address that the password or verification
        /// code is being emailed to.
        /// </summary>
        public String Email { get; set; }

        /// <summary>
        /// Gets or sets a Boolean value indicating whether or not the
        /// operation was successful.
        /// </summary>
        public Boolean IsSuccessful { get; set; }

        #endregion Properties

    }
}
