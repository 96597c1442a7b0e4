using System;
using System.Windows;
using System.Windows.Media;
using TORVALIX.Data.Documents;
using TORVALIX.Data.Documents.Structure;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    /// <summary>
    /// Provides properties and methods for rendering page transitions.
    /// </summary>
    public class CurlTransition : TransitionBase
    {
        const double K = 0.36;
        const double R = 1.5688888888888888;

        double shadowWidth = 25;

        /// <summary>
        /// Initializes a new instance of <see cref="CurlTransition"/>.
        /// </summary>
        /// <param name="pageCanvas"></param>
        public CurlTransition( PageCanvas pageCanvas )
            : base( pageCanvas )
        {
        }

        public override double AnimationDuration
        {
            get { return 1.0; }
        }


        /// <summary>
        /// Render this transition.
        /// </summary>
        /// <param name="drawingContext"></param>
        /// <param name="pageNumber"></param>
        /// <param name="pageLayout">Whether this is a one page or two page transition</param>
        /// <returns>Whether the page was completely rendered.</returns>
        public override bool Render( DrawingContext drawingContext, double pageNumber, PageLayout pageLayout )
        {
            var imagesFullyRendered = true;

            // Clear page bound
            this.ClearRenderedPageBounds();

            int pageCount = this.PageCanvas.PageCount;

            // With no pages, nothing is drawn and the result counts as fully rendered.
            if ( pageCount == 0 )
            {
                return imagesFullyRendered;
            }

            double xOffset = this.Margin.Left;               
            double yOffset = this.Margin.Top;

            if ( pageLayout == PageLayout.Right )    // page 0 is positioned aginst the right, so there is no space for odd pages
            {
                // The nearest even page is the left page of the spread. For example, 2.3 gives 2,
                // so the pages shift left by 0.7 of a page width.
                int leftPageNumber = ((int)Math.Round( pageNumber / 2 )) * 2;
                double width = this.PageCanvas.ScaledPageSize.Width;
                xOffset = xOffset - width * ( 1 - Math.Abs( pageNumber - leftPageNumber ) );
            }

            if ( pageLayout == PageLayout.Tablet )          // left page of a spread is always even
            {
                int leftPageNumber = ((int)Math.Round( pageNumber / 2 )) * 2;
                double width = 2 * this.PageCanvas.ScaledPageSize.Width;
                // Scrolls by the amount the two-page spread is wider than the canvas, scaled by
                // how far the turn is from the spread.
                xOffset -= ( width - this.PageCanvas.RenderSize.Width ) * ( 1 - Math.Abs( pageNumber - leftPageNumber ) );
            }

            var rect = new Rect( xOffset, yOffset, this.PageCanvas.ScaledPageSize.Width, this.PageCanvas.ScaledPageSize.Height );
            int pageNumberInt = (int)Math.Floor( pageNumber );  // e.g. 2
            double fraction = pageNumber - pageNumberInt;    // e.g. for 2.3, this is 0.3

            // Odd page transition, so treat odd page as the first of a spread
            if ( ( pageNumberInt & 1 ) == 1 )
            {
                fraction = 0;
                pageNumberInt = pageNumberInt + 1;
            }

            // Page pageNumberInt - 1 fills the left slot. Page 0 has nothing to its left.
            if ( pageNumberInt > 0 )
            {
                PageReference currentPageReference = this.PageCanvas.GetPageReference( pageNumberInt - 1 );
                // Once any draw reports an incomplete image, the result stays false.
                imagesFullyRendered = this.PageCanvas.DrawPageInRect( drawingContext, currentPageReference, rect ) ? imagesFullyRendered : false;
                this.StoreRenderedPageBounds( currentPageReference, rect );
            }
         
            // shift right for right side
            rect.X += this.PageCanvas.ScaledPageSize.Width;

            // With no turn in progress, only the static spread is drawn and the curl is skipped.
            if ( fraction == 0 )
            {
                // Fraction set to zero means we are on the 2nd page of a spread being shown alone
                // So only draw the first page
                if ( pageNumberInt < pageCount )
                {
                    PageReference currentPageReference = this.PageCanvas.GetPageReference( pageNumberInt );
                    imagesFullyRendered = this.PageCanvas.DrawPageInRect( drawingContext, currentPageReference, rect ) ? imagesFullyRendered : false;
                    this.StoreRenderedPageBounds( currentPageReference, rect );
                }

                return imagesFullyRendered;
            }

            // Mid-turn, the right slot shows pageNumberInt + 2, which is uncovered as the curl
            // passes. The curl itself draws pageNumberInt and pageNumberInt + 1.
            if ( pageNumberInt + 2 < pageCount )
            {
                PageReference nextPageReference = this.PageCanvas.GetPageReference( pageNumberInt + 2 );
                imagesFullyRendered = this.PageCanvas.DrawPageInRect( drawingContext, nextPageReference, rect ) ? imagesFullyRendered : false;
                this.StoreRenderedPageBounds( nextPageReference, rect );
            }

            // draw page curl
            imagesFullyRendered = this.RenderPageLayout( drawingContext, rect, pageNumberInt, fraction, true ) ? imagesFullyRendered : false;

            return imagesFullyRendered;
        }

        private bool RenderPageLayout( DrawingContext drawingContext, Rect rect, int intPageNumber, double fraction, bool doublePages )
        {
            double left = rect.X - PageCanvas.ScaledPageSize.Width;
            double top = rect.Y;
            double right = rect.X;
            double alfa = Math.Asin(0.6373937677053825);
            // beta runs from alfa at fraction 0 to -alfa at fraction 1, passing 0 at fraction 0.5,
            // so the turn swings symmetrically.
            double beta = alfa - fraction * 2.0 * alfa;

            double offsetX = K * PageCanvas.ScaledPageSize.Width;
            double h = R * PageCanvas.ScaledPageSize.Width;

            double x = h * Math.Sin(beta);
            double y = top + PageCanvas.ScaledPageSize.Height + (h - offsetX) - (h * Math.Cos(beta));
            double yTmp = top + PageCanvas.ScaledPageSize.Height;
            // Places D on the bottom edge so that it is as far from A as from the unturned
            // bottom-right corner (W, bottom): |DA| = W - xTmp. Solving gives this formula. It
            // divides by zero when x equals the page width.
            double xTmp = (PageCanvas.ScaledPageSize.Width * PageCanvas.ScaledPageSize.Width - Math.Pow(x,2) - Math.Pow(yTmp - y,2)) / (2 * (PageCanvas.ScaledPageSize.Width - x));

            //Left align the coordinates to the PageCanvas location
            x += right;
            xTmp += right;

            Point ptRotationCenter = new Point(x, y);                                                   // A
            Point ptBottomPageCorner = new Point(xTmp, yTmp);                                           // D
            Vector vectorDtoB = ptRotationCenter - ptBottomPageCorner;
            // Normalized so that scaling by page width or height gives lengths in pixels. This
            // yields NaN if A and D coincide.
            vectorDtoB.Normalize();
            Vector orthoVector = new Vector(-vectorDtoB.Y, vectorDtoB.X);                               // (DB)_ort

            // H is one page height from A, perpendicular to the D-to-A edge. ptCornerLeft is one
            // page width back along that edge.
            Point ptCornerRight = ptRotationCenter + PageCanvas.ScaledPageSize.Height * orthoVector;   // H
            Point ptCornerLeft = ptCornerRight - PageCanvas.ScaledPageSize.Width * vectorDtoB;

            // Where the fold edge A-H crosses the right edge of the right page. If there is no
            // crossing, the top edge is tried instead.
            Point ptContour = LineSegmentIntersection(ptRotationCenter, ptCornerRight, new Point(right + PageCanvas.ScaledPageSize.Width, top), new Point(right + PageCanvas.ScaledPageSize.Width, top + PageCanvas.ScaledPageSize.Height));
            Point ptContour2 = LineSegmentIntersection(ptCornerRight, ptCornerLeft, new Point(left, top), new Point(right + PageCanvas.ScaledPageSize.Width, top));

            // Create geometry to clip left side of the page
            StreamGeometry sg1 = new StreamGeometry();
            StreamGeometry sg2 = new StreamGeometry();
            if ( !Double.IsNaN( ptContour.X ) )
            {
                using ( StreamGeometryContext gctx = sg1.Open() )
                {
                    gctx.BeginFigure( new Point( right, 0 ), true, true );
                    gctx.LineTo( new Point( right + PageCanvas.ScaledPageSize.Width, 0 ), false, false );
                    gctx.LineTo( ptContour, false, false );
                    gctx.LineTo( ptBottomPageCorner, false, false );
                    gctx.LineTo( new Point( 0, top + PageCanvas.ScaledPageSize.Height ), false, false );
                }

                using ( StreamGeometryContext gctx = sg2.Open() )
                {
                    gctx.BeginFigure( ptBottomPageCorner, true, true );
                    gctx.LineTo( ptRotationCenter, false, false );
                    gctx.LineTo( ptContour, false, false );
                }
            }
            else if ( !Double.IsNaN( ptContour2.X ) )
            {
                using ( StreamGeometryContext gctx = sg1.Open() )
                {
                    gctx.BeginFigure( new Point( 0, 0 ), true, true );
                    gctx.LineTo( ptContour2, false, false );
                    gctx.LineTo( ptBottomPageCorner, false, false );
                    gctx.LineTo( new Point( 0, top + PageCanvas.ScaledPageSize.Height ), false, false );
                }

                using ( StreamGeometryContext gctx = sg2.Open() )
                {
                    gctx.BeginFigure( ptBottomPageCorner, true, true );
                    gctx.LineTo( ptRotationCenter, false, false );
                    gctx.LineTo( ptCornerRight, false, false );
                    gctx.LineTo( ptContour2, false, false );
                }
            }

            // Front of the turning page, clipped to the part not yet folded over.
            drawingContext.PushClip( sg1 );

            // Draw left side of the page
            bool imagesFullyRendered = this.PageCanvas.DrawPageInRect( drawingContext, this.PageCanvas.GetPageReference( intPageNumber ), rect );
            drawingContext.Pop();

            // Clip the right side of the page
            drawingContext.PushClip( sg2 );

            // Set up the transform's
            // Used to rotate the other outer side of the page in a little 3d effect
            TransformGroup rotation = new TransformGroup();
            // Converted to degrees for RotateTransform. The reversed D-to-A direction gives the
            // angle of the turned page's bottom edge.
            double rotationAngle = (180 * Math.Atan2(-vectorDtoB.Y, -vectorDtoB.X) / Math.PI);

            double dx = x - left;
            if ( !doublePages )
            {
                //if we are on a single page on the left side then we need to flip the image
                rotation.Children.Add( new ScaleTransform( -1, 1, this.PageCanvas.ScaledPageSize.Width / 2, 0 ) );
                dx = x + left;
            }

            rotation.Children.Add( new RotateTransform( rotationAngle, left, PageCanvas.ScaledPageSize.Height ) );
            rotation.Children.Add( new TranslateTransform( dx, y - top - this.PageCanvas.ScaledPageSize.Height ) );
            

            drawingContext.PushTransform( rotation );
            
            // Draw the other side of the page rotated with the transform
            if ( !doublePages )
            {
                this.PageCanvas.DrawPageInRect( drawingContext, this.PageCanvas.GetPageReference( intPageNumber ), rect );
            }
            else
            {
                // The back side is drawn at the left page position, and the transform then moves
                // it onto the fold.
                rect.X = rect.X - this.PageCanvas.ScaledPageSize.Width;
                this.PageCanvas.DrawPageInRect( drawingContext, this.PageCanvas.GetPageReference( intPageNumber + 1 ), rect );
            }

            // Remove the transform + geometry clip for the 2nd page
            drawingContext.Pop();
            drawingContext.Pop();

            return imagesFullyRendered;
        }

        /// <summary>
        /// Draw gradient at curl edges, being used to position some sort of highlight over the other side of the "paper"...
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="ptULRect"></param>
        /// <param name="ptLRRect"></param>
        private void DrawGradient( DrawingContext dc, Point ptULRect, Point ptLRRect, Point ptGrad1, Point ptGrad2, bool rightSide )
        {
            var brushGrad = new LinearGradientBrush();
            var rectGrad = new RectangleGeometry( new Rect( ptULRect, ptLRRect ) );

            brushGrad.MappingMode = BrushMappingMode.Absolute;

            double deltaY = ( ptGrad2.Y - ptGrad1.Y );
            double deltaX = ( ptGrad2.X - ptGrad1.X );

            // Midpoint of gradient line
            var ptMidLine = new Point( ( ptGrad1.X + ptGrad2.X ) / 2, ( ptGrad1.Y + ptGrad2.Y ) / 2 );

            // Vector of the gradient line
            Vector vectorLine = new Vector( deltaX, -deltaY );

            // Vector ortho of the gradient line
            var vectorOrtho = new Vector( vectorLine.Y, -vectorLine.X );

            //normalization of ortho vector
            vectorOrtho.Normalize();
            // The ortho vector is rescaled to length deltaX * deltaY / |line|, which sets the
            // gradient span on each side of the midpoint.
            vectorOrtho *= deltaX * deltaY / vectorLine.Length;

            if ( rightSide )
                brushGrad.StartPoint = ptMidLine + vectorOrtho;
            else
            {
                // Left side
                brushGrad.StartPoint = ptMidLine - vectorOrtho;
            }

            if ( rightSide )
                brushGrad.EndPoint = ptMidLine - vectorOrtho;
            else
            {
                // Left side
                brushGrad.EndPoint = ptMidLine + vectorOrtho;
            }


            // Setup gradient color and transitions
            brushGrad.GradientStops.Add( new GradientStop( Colors.Transparent, 0 ) );
            // Stops at 0.499 and 0.500 make a hard edge at the midpoint instead of a gradual fade.
            brushGrad.GradientStops.Add( new GradientStop( Colors.Transparent, 0.499 ) );
            brushGrad.GradientStops.Add( new GradientStop( Color.FromArgb( 0x80, 0, 0, 0 ), 0.500 ) );
            // Converts the shadow width in pixels to a gradient offset. For example, a gradient
            // length of 250 gives 25 / 250 = 0.1, so the shadow fades out at 0.6.
            brushGrad.GradientStops.Add( new GradientStop( Color.FromArgb( 0x0, 0, 0, 0 ), 0.500 + this.shadowWidth / ( brushGrad.EndPoint - brushGrad.StartPoint ).Length ) );

            dc.DrawGeometry( brushGrad, null, rectGrad );
        }

        private Point LineSegmentIntersection( Point pt1Beg, Point pt1End, Point pt2Beg, Point pt2End )
        {
            Point a = pt1Beg;
            Point b = pt2Beg;
            Vector n = pt1End - pt1Beg;
            Vector m = pt2End - pt2Beg;
            double det = n.X * m.Y - n.Y * m.X;

            // Solves a + t*n = b + s*m. Parallel segments give det 0, so t and s become infinite
            // or NaN, and the result always has NaN coordinates.
            double t = ( ( b.X * m.Y - b.Y * m.X ) - ( a.X * m.Y - a.Y * m.X ) ) / det;
            double s = ( ( a.Y * n.X - a.X * n.Y ) - ( b.Y * n.X - b.X * n.Y ) ) / det;

            // Outside either segment the result is NaN, and callers test X for NaN to choose the
            // clip shape.
            if ( t < 0 || t > 1 || s < 0 || s > 1 )
            {
                return new Point( Double.NaN, Double.NaN );
            }
            else
            {
                return a + t * n;
            }
        }
    }
}
