using System;

namespace TORVALIX.Security
{
    /// <summary>
    /// This class contains the event arguments for a change password event.
    /// </summary>
    public class ChangePasswordEventArgs : EventArgs
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ChangePasswordEventArgs class.
        /// </summary>
        public ChangePasswordEventArgs()
        {
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets a Boolean value indicating whether or not the
        /// operation was successful.
        /// </summary>
        public Boolean IsSuccessful { get; set; }

        #endregion Properties

    }
}
