namespace TORVALIX.Data
{
    /// <summary>
    /// Store availability of a product. No code reads a particular value; the text the store
    /// sends is kept in Book.ProductAvailabilityInfo and ProductAvailabilityDescription.
    /// </summary>
    public enum ProductAvailability
    {
        /// <summary>Availability not known.</summary>
        Unknown
    }
}
