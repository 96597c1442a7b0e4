/*
 * Base for page transitions that draw pages onto a PageCanvas and map points between the drawing
 * element and page coordinates. Subclasses implement Render and, while drawing, record each page's
 * on-element bounds through ClearRenderedPageBounds and StoreRenderedPageBounds. The two
 * coordinate methods work only for pages recorded that way. Both conversions scale by the canvas's
 * EffectivePageScale, read at call time.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    public abstract class TransitionBase : ITransition
    {
        #region Member Variables

        /// <summary>
        /// Keyed by page, holding the rect each page was last drawn at in element coordinates, with
        /// one entry per page.
        /// </summary>
        Dictionary<PageReference, Rect> _renderedPageBounds = new Dictionary<PageReference, Rect>();

        #endregion // Member Variables

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TransitionBase"/> class.
        /// </summary>
        /// <param name="pageCanvas">The page canvas.</param>
        protected TransitionBase(PageCanvas pageCanvas)
        {
            PageCanvas = pageCanvas;
        }

        #endregion // Constructor

        #region Properties
        protected PageCanvas PageCanvas { get; private set; }

        public abstract double AnimationDuration
        {
            get;
        }
        public virtual Visual VisualChild
        {
            get { return null; }
        }

        /// <summary>
        /// Returns a thickness representing the start and end offsets if the transition does not end on a page
        /// boundary.
        /// </summary>
        public virtual Thickness Margin
        {
            // Zero by default, meaning the transition ends on page boundaries.
            get { return new Thickness(0); }
        }

        #endregion // Properties

        #region Public Methods

        /// <summary>
        /// Finds a recorded page whose bounds contain the point and converts the point to unscaled
        /// page coordinates; e.g. bounds at (100, 50), scale 2 and point (300, 250) give (100,
        /// 100). If bounds overlap, whichever the dictionary enumerates first wins; when none
        /// matches, it returns false with an invalid reference.
        /// </summary>
        public virtual bool ElementToPageCoordinates(Point elementPosition, out PageReference pageReference, out Point positionWithinPage)
        {
            pageReference = PageReference.Invalid;
            positionWithinPage = new Point();

            double scale = PageCanvas.EffectivePageScale;

            foreach (var kvp in _renderedPageBounds)
            {
                var bounds = kvp.Value;
                if (bounds.Contains(elementPosition))
                {
                    pageReference = kvp.Key;
                    positionWithinPage = new Point(
                        (elementPosition.X - kvp.Value.X) / scale,
                        (elementPosition.Y - kvp.Value.Y) / scale);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Inverse of the above: (100, 100) on that page maps back to (300, 250); returns false for
        /// an invalid or unrecorded page.
        /// </summary>
        public virtual bool PageToElementCoordinates(PageReference pageReference, Point positionWithinPage, out Point elementPosition)
        {
            elementPosition = new Point();

            Rect bounds;
            if (pageReference.IsValid && _renderedPageBounds.TryGetValue(pageReference, out bounds))
            {
                double scale = PageCanvas.EffectivePageScale;

                elementPosition = new Point(
                    positionWithinPage.X * scale + bounds.X,
                    positionWithinPage.Y * scale + bounds.Y);
                return true;
            }

            return false;
        }
        #endregion // Public Methods

        #region Protected Methods

        /// <summary>
        /// Called by subclasses before recording a fresh set of bounds, so pages from an earlier
        /// render no longer match.
        /// </summary>
        protected void ClearRenderedPageBounds()
        {
            _renderedPageBounds.Clear();
        }

        /// <summary>
        /// Overwrites any earlier bounds for the same page.
        /// </summary>
        protected void StoreRenderedPageBounds(PageReference pageReference, Rect pageBounds)
        {
            _renderedPageBounds[pageReference] = pageBounds;
        }

        #endregion // Protected Methods

        #region ITransition Members

        public abstract bool Render(DrawingContext drawingContext, double pageNumber, PageLayout pageLayout);

        #endregion
    }
}
