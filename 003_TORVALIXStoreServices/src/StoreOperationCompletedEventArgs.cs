/*
 * Defines the completion result for store operations on top of AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;
using TORVALIX.Data;

namespace TORVALIX.Store.Services
{
    public class StoreOperationCompletedEventArgs : AsyncCompletedEventArgs
    {
        public StoreOperationCompletedEventArgs(Exception error, bool cancelled, object userState) 
            : base(error, cancelled, userState)
        {
        }
        /// <summary>
        /// Builds a result with no error, not cancelled and no user state.
        /// </summary>
        public StoreOperationCompletedEventArgs() : base(null, false, null) { }
    }
}
