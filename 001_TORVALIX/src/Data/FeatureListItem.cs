using System;
using System.Xml.Serialization;

namespace TORVALIX.Data
{
    /// <summary>
    /// Represents a single feature to be shown in the FeatureListItemControl
    /// </summary>
    [SerializableAttribute]
    public class FeatureListItem
    {
        /// <summary>
        /// Public settable properties, so XmlSerializer can round-trip each item.
        /// </summary>
        public string Title { get; set; }
        public string Description { get; set; }
        public string IconSource { get; set; }
    }
}
