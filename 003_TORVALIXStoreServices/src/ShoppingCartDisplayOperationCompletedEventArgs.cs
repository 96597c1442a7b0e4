/*
 * Event data for a cart display request, with the ShoppingCart in CartDisplayOutput next to the
 * standard error, cancellation and user-state values. The parameterless and cart-only constructors
 * report no error, no cancellation and no user state. CartDisplayOutput stays null unless it is
 * set.
 */
using System;
using TORVALIX.Store.Services.DTO;
using System.ComponentModel;

namespace TORVALIX.Store.Services
{
    public class ShoppingCartDisplayOperationCompletedEventArgs : AsyncCompletedEventArgs
    {
        public ShoppingCartDisplayOperationCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        public ShoppingCartDisplayOperationCompletedEventArgs(ShoppingCart cartDisplayOutput, Exception error, 
                    bool cancelled, object userState) : base(error, cancelled, userState)
        {
            this.CartDisplayOutput = cartDisplayOutput;
        }

        public ShoppingCartDisplayOperationCompletedEventArgs() : base(null, false, null)
        {
        }

        public ShoppingCartDisplayOperationCompletedEventArgs(ShoppingCart cartDisplayOutput) : 
            base(null, false, null)
        {
            this.CartDisplayOutput = cartDisplayOutput;
        }

        public ShoppingCart CartDisplayOutput { get; set; }
    }
}
