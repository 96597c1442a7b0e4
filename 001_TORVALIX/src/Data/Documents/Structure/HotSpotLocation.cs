/*
 * Immutable pair of a PageReference and a Rect, marking one rectangular area on one page. Both
 * values are fixed by the constructor.
 */
using System.Windows;

namespace TORVALIX.Data.Documents.Structure
{
    /// <summary>
    /// Describes a location within a Hot Spot.
    /// </summary>
    public class HotSpotLocation
    {
        public PageReference PageReference { get; private set; }
        public Rect Rectangle { get; private set; }

        #region Constructors

        public HotSpotLocation(PageReference pageReference, Rect rectangle)
        {
            PageReference = pageReference;
            Rectangle = rectangle;
        }

        #endregion
    }
}
