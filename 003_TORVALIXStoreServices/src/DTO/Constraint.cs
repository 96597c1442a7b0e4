namespace TORVALIX.Store.Services.DTO
{
    /// <summary>
    /// One value of a search facet; refining a search by it keeps the results that have it.
    /// </summary>
    public class Constraint
    {
        /// <summary>
        /// The index of the facet it belongs to.
        /// </summary>
        public string FacetIndex { get; set; }

        /// <summary>
        /// The value searched for.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The title shown.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The number of results with this value.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Set when the search was refined by this value.
        /// </summary>
        public string selected { get; set; }
    }
}
