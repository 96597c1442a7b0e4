using System.Collections.ObjectModel;

namespace TORVALIX.Store.Data
{
    /// <summary>
    /// The special collections of the store and the one it features.
    /// </summary>
    public class SpecialCollections
    {
        public SpecialCollections()
        {
            Collections = new ObservableCollection<SpecialCollection>();
        }

        /// <summary>
        /// All the special collections.
        /// </summary>
        public ObservableCollection<SpecialCollection> Collections { get; set; }

        /// <summary>
        /// The collection shown first.
        /// </summary>
        public SpecialCollection FeaturedCollection { get; set; }
    }
}
