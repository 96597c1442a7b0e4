namespace TORVALIX.Data
{
    /// <summary>
    /// Where a store book comes from.
    /// </summary>
    public enum ProductSource
    {
        /// <summary>
        /// Sold through the DralaLix store.
        /// </summary>
        DralaLix,

        /// <summary>
        /// Added by hand; it downloads at once, without a purchase.
        /// </summary>
        Manual
    }
}
