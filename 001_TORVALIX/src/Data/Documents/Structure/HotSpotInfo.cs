/*
 * Abstract base for page regions that stores the locations a region covers. The single-location
 * constructor wraps its argument in a one-element array. The other constructor keeps the given
 * sequence exactly as it was passed in.
 */
using System.Collections.Generic;

namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// Contains common info about a Hot Spot.
    /// </summary>
    public abstract class HotSpotInfo
    {
        public IEnumerable<HotSpotLocation> Locations { get; private set; }

        #region Constructors

        protected HotSpotInfo(HotSpotLocation location)
        {
            Locations = new[] { location };
        }

        protected HotSpotInfo(IEnumerable<HotSpotLocation> locations)
        {
            Locations = locations;
        }

        #endregion
    }
}
