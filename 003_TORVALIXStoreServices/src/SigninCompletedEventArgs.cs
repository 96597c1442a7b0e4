/*
 * Event data for a sign-in, carrying BookVaultID as a long next to the standard error,
 * cancellation and user-state values. Constructors without an ID leave it at 0, and those without
 * error arguments report no error, no cancellation and no state.
 */
using System;
using System.ComponentModel;

namespace TORVALIX.Store.Services
{
    public class SigninCompletedEventArgs : AsyncCompletedEventArgs
    {
        public SigninCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        public SigninCompletedEventArgs(long bookvaultID, Exception error, bool cancelled, object userState) : 
            base(error, cancelled, userState)
        {
            BookVaultID = bookvaultID;
        }

        public SigninCompletedEventArgs() : base(null, false, null)
        {
        }

        public SigninCompletedEventArgs(long bookvaultID) : 
            base(null, false, null)
        {
            BookVaultID = bookvaultID;
        }

        public long BookVaultID { get; set; }
    }
}
