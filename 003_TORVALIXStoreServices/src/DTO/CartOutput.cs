using System;

namespace TORVALIX.Store.Services.DTO
{
    /// <summary>
    /// The token returned when a cart is created.
    /// </summary>
    public class CartOutput
    {
        /// <summary>
        /// Token used to refer to the
        /// Cart being created
        /// </summary>
        public String CartId { get; set; }
    }
}
