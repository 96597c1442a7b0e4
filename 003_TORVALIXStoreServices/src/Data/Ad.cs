namespace TORVALIX.Store.Data
{
    /// <summary>
    /// A store ad. TargetType says what a click opens: "Category" (TargetValue is a catalog or
    /// category id) or "ISBN".
    /// </summary>
    public class Ad
    {
        /// <summary>
        /// The name the opened page shows.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The title of the ad.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The text of the ad.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// "Category" or "ISBN".
        /// </summary>
        public string TargetType { get; set; }

        /// <summary>
        /// The id or ISBN that the ad opens.
        /// </summary>
        public string TargetValue { get; set; }

        /// <summary>
        /// The category the ad opens, if any.
        /// </summary>
        public Category Category { get; set; }
    }
}
