// Stand-in for Microsoft.Practices.Prism.Regions.RegionManager (Prism 4). The program only
// creates it (App registers a factory for IRegionManager), so it has no members here.
namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Keeps the regions of one part of the UI.
    /// </summary>
    public class RegionManager : IRegionManager
    {
    }
}
