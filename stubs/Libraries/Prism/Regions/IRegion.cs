// Stand-in for Microsoft.Practices.Prism.Regions.IRegion (Prism 4), with only the members the
// program calls.
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// A named place in the UI that holds views.
    /// </summary>
    public interface IRegion
    {
        /// <summary>
        /// Gets the name of the region.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the views in the region, in the order they were added.
        /// </summary>
        IEnumerable<object> Views { get; }

        /// <summary>
        /// Adds a view to the region.
        /// </summary>
        IRegionManager Add(object view);

        /// <summary>
        /// Removes a view from the region.
        /// </summary>
        void Remove(object view);
    }
}
