using System.Windows;
using TORVALIX.Configuration;
using TORVALIX.Windows.Controls;

namespace TORVALIX.Models
{
    /// <summary>
    /// The service addresses from the settings that Platform reads: the Test set when the
    /// running application says it does not use production, otherwise the Production set.
    /// </summary>
    public class BookVaultSettings : IBookVaultSettings
    {
        private static readonly BookVaultSettings _current = new BookVaultSettings();

        /// <summary>
        /// Gets the settings of the running application.
        /// </summary>
        public static IBookVaultSettings Current
        {
            get { return _current; }
        }

        private static bool IsUsingProduction
        {
            get
            {
                var application = Application.Current as IMirevexApplication;
                return application == null || application.IsUsingProduction;
            }
        }

        /// <summary>Gets the book vault SOAP service address.</summary>
        public string BookVaultUrl
        {
            get { return IsUsingProduction ? Platform.Instance.BookVaultServiceProductionUrl : Platform.Instance.BookVaultServiceTestUrl; }
        }

        /// <summary>Gets the Midezo vendor API base address.</summary>
        public string MidezoVendorUrl
        {
            get { return IsUsingProduction ? Platform.Instance.MidezoVendorServiceProductionUrl : Platform.Instance.MidezoVendorServiceTestUrl; }
        }

        /// <summary>Gets the SOLMELIA DRM authority address.</summary>
        public string SolmeliaAuthority
        {
            get { return IsUsingProduction ? Platform.Instance.SolmeliaAuthorityProductionUrl : Platform.Instance.SolmeliaAuthorityTestUrl; }
        }
    }
}
