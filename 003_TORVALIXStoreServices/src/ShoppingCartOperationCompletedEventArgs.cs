/*
 * Event data for a cart operation. It holds a CartOutput, whose CartId refers to the cart, next to
 * the standard error, cancellation and user-state values. CartOutput stays null after the
 * parameterless or error-only constructors.
 */
using System;
using System.Collections.Generic;
using TORVALIX.Store.Services.DTO;
using System.ComponentModel;

namespace TORVALIX.Store.Services
{
    public class ShoppingCartOperationCompletedEventArgs : AsyncCompletedEventArgs
    {
        public ShoppingCartOperationCompletedEventArgs(Exception error, bool cancelled, object userState) :
            base(error, cancelled, userState)
        {
        }

        public ShoppingCartOperationCompletedEventArgs(CartOutput cartOutput, List<Filter> availableFilters, Exception error, 
                    bool cancelled, object userState) : base(error, cancelled, userState)
        {
            CartOutput = cartOutput;
        }

        public ShoppingCartOperationCompletedEventArgs() : base(null, false, null)
        {
        }

        public ShoppingCartOperationCompletedEventArgs(CartOutput cartOutput) : 
            base(null, false, null)
        {
            CartOutput = cartOutput;
        }

        public CartOutput CartOutput { get; set; }
    }
}
