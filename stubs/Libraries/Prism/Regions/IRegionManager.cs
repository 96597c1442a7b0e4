// Stand-in for Microsoft.Practices.Prism.Regions.IRegionManager (Prism 4), with only the members
// the program calls.
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Keeps the regions of one part of the UI by name.
    /// </summary>
    public interface IRegionManager
    {
        /// <summary>
        /// Gets the regions by name.
        /// </summary>
        IDictionary<string, IRegion> Regions { get; }
    }
}
