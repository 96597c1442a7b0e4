using System.Collections.Generic;

namespace TORVALIX.Store.Services.DTO
{
    /// <summary>
    /// A search facet (such as a genre or a format) and the constraints it offers to refine by.
    /// </summary>
    public class Facet
    {
        /// <summary>
        /// The facet's index name, such as "PRDFORM".
        /// </summary>
        public string FacetIndex { get; set; }

        /// <summary>
        /// The title shown for the facet.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The values to refine by.
        /// </summary>
        public List<Constraint> Constraints { get; set; }
    }
}
