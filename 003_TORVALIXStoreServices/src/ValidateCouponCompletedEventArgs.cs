using System;
using TORVALIX.Store.Data;

namespace TORVALIX.Store.Services
{
    /// <summary>
    /// The result of a coupon check: an exception, the gateway's errors, or the savings and the
    /// cart total with the coupon.
    /// </summary>
    public class ValidateCouponCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// The exception the request failed with, if any.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// The errors the gateway returned (the coupon was refused), or null.
        /// </summary>
        public Errors Errors { get; set; }

        /// <summary>
        /// The amount the coupon saves.
        /// </summary>
        public double PromoSavings { get; set; }

        /// <summary>
        /// The cart total with the coupon.
        /// </summary>
        public double CartTotal { get; set; }
    }
}
