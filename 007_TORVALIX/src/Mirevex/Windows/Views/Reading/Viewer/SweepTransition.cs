/*
 * Draws a horizontally scrolling strip of pages for a fractional page position. Each page is faded
 * by its distance from that position, and a shaded spine is added on paired layouts. Render lays
 * out one rectangle per slot from left to right. It computes each slot's opacity with SmoothStep
 * and draws only pages that are visible, non-negligible and in range. OpacityManager keeps at most
 * one opacity push active on the shared DrawingContext, and disposing it pops whatever is still
 * pushed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    /// <summary>
    /// Simple transition where one page sweeps away horizontally while the next takes its place
    /// </summary>
    public class SweepTransition : TransitionBase
    {
        /// <summary>
        /// Tracks the single opacity layer pushed on the context, so nested pushes never pile up
        /// across pages.
        /// </summary>
        private sealed class OpacityManager : IDisposable
        {
            public OpacityManager(DrawingContext drawingContext)
            {
                _drawingContext = drawingContext;
            }

            public void SetOpacity(double opacity)
            {
                // Repeating the current opacity does nothing, so consecutive full-opacity pages
                // cost no push or pop.
                if (_opacity != opacity)
                {
                    if (_isPushed)
                    {
                        _drawingContext.Pop();
                        _isPushed = false;
                    }

                    // Values from 0.99 up are drawn without a push, as if fully opaque.
                    if (opacity < _opacityThreshold)
                    {
                        _drawingContext.PushOpacity(opacity);
                        _isPushed = true;
                    }

                    _opacity = opacity;
                }
            }

            public void Dispose()
            {
                if (_isPushed)
                {
                    _drawingContext.Pop();
                    _isPushed = false;
                }
            }

            private const double _opacityThreshold = 0.99;

            private readonly DrawingContext _drawingContext;
            private bool _isPushed;
            private double _opacity = 1.0;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pageCanvas">The page canvas.</param>
        public SweepTransition(PageCanvas pageCanvas)
            : base(pageCanvas)
        {
            // The gradient runs left to right: transparent up to three quarters of the width, then
            // darkening to alpha 25 black at the right edge. Freezing makes it immutable and
            // shareable across renders.
            _shadowGradient = new LinearGradientBrush();
            _shadowGradient.StartPoint = new Point(0, 0.5);
            _shadowGradient.EndPoint = new Point(1, 0.5);
            _shadowGradient.GradientStops.Add(
                new GradientStop(Color.FromArgb((byte)0, (byte)0, (byte)0, (byte)0), 0.75));
            _shadowGradient.GradientStops.Add(
                new GradientStop(Color.FromArgb((byte)25, (byte)0, (byte)0, (byte)0), 1.0));
            _shadowGradient.Freeze();
        }

        /// <summary>
        /// Gets the animation duration.
        /// </summary>
        public override double AnimationDuration
        {
            get
            {
                return 0.3;
            }
        }

        /// <summary>
        /// Rectangle in screen coordinates of the viewport.
        /// </summary>
        private Rect ViewportBounds
        {
            get
            {
                // Maps the parent's origin into canvas coordinates; without a UIElement parent the
                // viewport is assumed to start at the canvas origin.
                var element = VisualTreeHelper.GetParent(PageCanvas) as UIElement;
                var point = new Point(0, 0);
                if (element != null)
                {
                    point = element.TranslatePoint(point, PageCanvas);
                }

                return new Rect(point.X, point.Y, PageCanvas.ViewportWidth, PageCanvas.ViewportHeight);
            }
        }

        /// <summary>
        /// Renders the specified drawing context.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        /// <param name="pageNumber">Page number to render, fractional for half-page transitions.</param>
        /// <param name="pageLayout">Page layout.</param>
        /// <returns>True if all page images were rendered, false otherwise.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Big UX routine")]
        public override bool Render(DrawingContext drawingContext, double pageNumber, PageLayout pageLayout)
        {
            bool allPaintsSucceeded = true;
            ClearRenderedPageBounds();

            // Shifts the strip so that slot pageNumber starts at the left margin; a fractional
            // pageNumber yields an in-between scroll position.
            var leftOffset = Margin.Left - (pageNumber * PageCanvas.ScaledPageSize.Width);
            var topOffset = Margin.Top;

            var screenBounds = ViewportBounds;

            // The fade distance is one spread wide in TwoPage layout and one page otherwise.
            var fullStep = (pageLayout == PageLayout.TwoPage) ? 2.0 : 1.0;

            // On paired layouts slot 0 is left empty (pageIndex -1), so page 0 sits on the right
            // side of the first pair.
            var pageOffset = (pageLayout == PageLayout.OnePageAcrossAndHalf) ? 0 : 1;

            if (pageLayout == PageLayout.TwoAndHalfPage)
            {
                // Rounds to the nearest even page. For pageNumber 3, Math.Round(1.5) gives 2 and
                // currentPage is 4, so the extra shift scales with the distance 1.
                var currentPage = (int)Math.Round(pageNumber / 2.0) * 2;
                var spaceNeededForScaledLeftPages = 2 * PageCanvas.ScaledPageSize.Width;
                leftOffset -=
                    spaceNeededForScaledLeftPages - PageCanvas.RenderSize.Width +
                    Math.Abs(pageNumber - currentPage) * (PageCanvas.RenderSize.Width - (spaceNeededForScaledLeftPages / 2.0));
            }

            var pageRect = new Rect(leftOffset, topOffset, PageCanvas.ScaledPageSize.Width, PageCanvas.ScaledPageSize.Height);

            using (var opacityManager = new OpacityManager(drawingContext))
            {
                var pageCount = PageCanvas.PageCount;
                // Runs to pageCount inclusive because the one-slot offset pushes the last page to
                // slot pageCount.
                for (int index = 0; index <= pageCount; ++index)
                {
                    double pagesAway;
                    if (pageLayout == PageLayout.OnePageAcrossAndHalf)
                    {
                        pagesAway = Math.Abs(index - pageNumber);
                    }
                    else if (pageLayout == PageLayout.TwoPage)
                    {
                        // Integer division groups slots in pairs. Slots 4 and 5 both measure from
                        // 4, so both pages of a spread share one opacity.
                        pagesAway = Math.Abs(((index / 2) * 2) - pageNumber);
                    }
                    else
                    {
                        var halfNumber = pageNumber / 2.0;
                        // Half-way positions round up to the next spread. pageNumber 3 gives 1.5 +
                        // 0.5 = 2, while pageNumber 2 gives 1.
                        var nearestTarget = halfNumber + Math.Abs(halfNumber - Math.Round(halfNumber));
                        var spreadIndex = index / 2;
                        pagesAway = Math.Abs(spreadIndex - nearestTarget);
                    }

                    // With a = fullStep and b = half of it, the fade is reversed. For fullStep 1,
                    // a distance of 0.5 or less gives opacity 1, 0.75 gives 0.5, and 1 or more
                    // gives 0.
                    var opacity = _adjacentPageOpacity + ((1.0 - _adjacentPageOpacity) * SmoothStep(pagesAway, fullStep, 0.5 * fullStep));
                    var pageIndex = index - pageOffset;
                    if ((pageIndex >= 0) && (pageIndex < pageCount) &&
                        pageRect.IntersectsWith(screenBounds) &&
                        (opacity > 0.01))
                    {
                        opacityManager.SetOpacity(opacity);

                        var pageReference = PageCanvas.GetPageReference(pageIndex);
                        // The draw call comes first in the && so it still runs after an earlier
                        // failure.
                        allPaintsSucceeded =
                            PageCanvas.DrawPageInRect(drawingContext, pageReference, pageRect) &&
                            allPaintsSucceeded;

                        StoreRenderedPageBounds(pageReference, pageRect);

                        // Draw shadowed spine between left and right pages if not single page layout
                        if ((pageLayout != PageLayout.OnePageAcrossAndHalf) && ((pageIndex & 0x01) != 0))
                        {
                            // Odd pages fill the left slot of each pair, so the gradient's dark
                            // right edge falls on the spine.
                            drawingContext.DrawRectangle(_shadowGradient, null, pageRect);
                        }
                    }

                    // Advances on every slot, including skipped ones, so positions stay aligned
                    // with slot indexes.
                    pageRect.X += PageCanvas.ScaledPageSize.Width;
                }
            }

            return allPaintsSucceeded;
        }

        /// <summary>
        /// Hermite interpolation between two bounds
        /// </summary>
        /// <param name="x">x value for interpolation</param>
        /// <param name="a">Lower bounds for interpolation</param>
        /// <param name="b">Higher bounds for interpolation</param>
        /// <returns>Hermite interpolated point</returns>
        private static double SmoothStep(double x, double a, double b)
        {
            // Normalizes x to the 0 to 1 range between a and b, clamping outside values, then
            // applies the cubic 3x² − 2x³.
            x = Math.Max(0, Math.Min((x - a) / (b - a), 1));

            return (x * x) * (3 - (2 * x));
        }

        /// <summary>
        /// Lowest opacity a distant page fades to. At zero, pages a full step away become invisible
        /// and are skipped by the 0.01 test.
        /// </summary>
        private const double _adjacentPageOpacity = 0.0;

        private readonly LinearGradientBrush _shadowGradient;
    }
}
