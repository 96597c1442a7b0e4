namespace TORVALIX.Models
{
    /// <summary>
    /// Addresses of the book vault, the Midezo vendor API and the SOLMELIA DRM authority.
    /// </summary>
    public interface IBookVaultSettings
    {
        /// <summary>Gets the book vault SOAP service address.</summary>
        string BookVaultUrl { get; }

        /// <summary>Gets the Midezo vendor API base address.</summary>
        string MidezoVendorUrl { get; }

        /// <summary>Gets the SOLMELIA DRM authority address.</summary>
        string SolmeliaAuthority { get; }
    }
}
