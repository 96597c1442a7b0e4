/*
 * Carries the outcome of an asynchronous account creation: the new user ID and a success flag,
 * next to the standard error, cancellation and user-state values. Constructors without error
 * arguments pass no error, no cancellation and no state to the base class.
 */
using System;
using System.ComponentModel;

namespace TORVALIX.Store.Services
{
    public class CreateAccountCompletedEventArgs : AsyncCompletedEventArgs
    {
        public CreateAccountCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        public CreateAccountCompletedEventArgs(long userID, bool success, Exception error, bool cancelled, object userState) : 
            base(error, cancelled, userState)
        {
            UserID = userID;
            Success = success;
        }

        /// <summary>
        /// UserID stays 0 and Success stays false when this constructor is used.
        /// </summary>
        public CreateAccountCompletedEventArgs() : base(null, false, null)
        {
        }

        public CreateAccountCompletedEventArgs(long userID, bool success) : 
            base(null, false, null)
        {
            UserID = userID;
            Success = success;
        }

        public bool Success { get; set; }

        public long UserID { get; set; }
    }
}
