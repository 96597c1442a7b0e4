// Stand-in for Microsoft.Practices.Prism.Regions.IRegionManager (Prism 4). The program only
// registers it in the service locator and never resolves it, so it has no members here.
namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Keeps the regions of one part of the UI.
    /// </summary>
    public interface IRegionManager
    {
    }
}
