// Stand-in for Microsoft.Practices.Prism.Regions.RegionManager (Prism 4), with only the members
// the program calls.
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// Keeps the regions of one part of the UI by name.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();

        /// <summary>
        /// Gets the regions by name.
        /// </summary>
        public IDictionary<string, IRegion> Regions
        {
            get { return _regions; }
        }
    }
}
