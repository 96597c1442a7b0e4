using System.Collections.Generic;
using TORVALIX.Store.Data;

namespace TORVALIX.Store.Services.DTO
{
    /// <summary>
    /// Search facets are grouped by rank and by genre, and both use the store's Category type.
    /// </summary>
    public class FacetList
    {
        public List<Category> Rank { get; set; }
        public List<Category> Genre { get; set; }

        /// <summary>
        /// The facets of a search reply.
        /// </summary>
        public List<Facet> Facets { get; set; }

    }
}
