// Stand-in for Microsoft.Practices.Prism.Regions.Region (Prism 4), with only the members the
// program calls.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// A region whose views can be bound to (the collection raises change notices).
    /// </summary>
    public class Region : IRegion
    {
        private readonly ObservableCollection<object> _views = new ObservableCollection<object>();

        /// <summary>
        /// Creates a region with the given name, owned by <paramref name="regionManager"/>.
        /// </summary>
        public Region(string name, IRegionManager regionManager)
        {
            Name = name;
            RegionManager = regionManager;
        }

        /// <summary>
        /// Gets the name of the region.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the region manager that owns the region.
        /// </summary>
        public IRegionManager RegionManager { get; private set; }

        /// <summary>
        /// Gets the views in the region, in the order they were added.
        /// </summary>
        public IEnumerable<object> Views
        {
            get { return _views; }
        }

        /// <summary>
        /// Adds a view to the region and returns the region's manager.
        /// </summary>
        public IRegionManager Add(object view)
        {
            _views.Add(view);
            return RegionManager;
        }

        /// <summary>
        /// Removes a view from the region.
        /// </summary>
        public void Remove(object view)
        {
            _views.Remove(view);
        }
    }
}
