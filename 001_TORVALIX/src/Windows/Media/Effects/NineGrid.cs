/*
 * Draws a resizable frame from eight edge and corner images and an optional center brush, in
 * nine-slice style. The four tile sizes mark the seams. Corners keep their pixel size, the four
 * sides stretch to fill the space between the corners, and the brush fills the inner rectangle.
 * All images and sizes are dependency properties that OnRender reads on each pass. OnRender pushes
 * guidelines at the seams and hands each piece to DrawImage, which skips empty rectangles.
 * LoadImage is a static helper that builds a frozen bitmap from an embedded resource, for use as
 * one of the images.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

using System.Windows.Media.Imaging;


namespace TORVALIX.Windows.Media.Effects {
    /// <summary>
    /// A grid-like control that scales with contents.  It is useful for drawing
    /// a "puck" on top of other controls, which may scale in size.
    /// </summary>
    public class NineGrid : FrameworkElement{
        /// <summary>
        /// Snapping keeps the stretched edges on whole device pixels so the seams between pieces do
        /// not blur.
        /// </summary>
        public NineGrid() {
            SnapsToDevicePixels = true;
            // The frame is purely visual: with hit testing off, mouse input goes to whatever lies
            // underneath it.
            this.IsHitTestVisible = false;
        }
        /// <summary>
        /// Reads a PNG embedded in the executing assembly, so the resource has to live in the same
        /// assembly as this class.
        /// </summary>
        public static BitmapImage LoadImage(string resourceName) {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // The name is wrapped into a fixed resource path, e.g. "Glow" becomes
            // "TORVALIX.Images.ElementEffects.Glow.png".
            image.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    String.Format("TORVALIX.Images.ElementEffects.{0}.png", resourceName));
            image.EndInit();
            // Freezing makes the bitmap read-only, so one loaded image can be shared by many
            // NineGrid instances.
            image.Freeze();
            return image;
        }
        /// <summary>
        /// Paints the center first and then the eight border pieces over it. Every image property
        /// must hold a BitmapImage, since the pixel sizes are read from it.
        /// </summary>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext) {
            try {
                double w = RenderSize.Width;
                double h = RenderSize.Height;

                // Guidelines sit on the four inner seams, at the left and top tile sizes and at
                // the width or height minus the right and bottom tile sizes, so pieces meeting
                // there snap to the same pixel edge.
                GuidelineSet guidelines = new GuidelineSet();

                guidelines.GuidelinesX.Add(TileWidthLeft);
                guidelines.GuidelinesX.Add(w - TileWidthRight);
                guidelines.GuidelinesY.Add(TileHeightTop);
                guidelines.GuidelinesY.Add(h - TileHeightBottom);

                // This push must be balanced by the Pop at the end of the try block.
                drawingContext.PushGuidelineSet(guidelines);

                // A zero-sized control draws nothing, but the guideline push and pop still run.
                if (h > 0 && w > 0) {
                    //This piece draws the center of the control
                    if (Background != null) {
                        // The inner rectangle grows half a unit to the left and up. Example:
                        // w=100, h=60, left and right tiles 10, top and bottom tiles 8 gives (9.5,
                        // 7.5, 80.5, 44.5), so the brush tucks under the left and top pieces.
                        drawingContext.DrawRectangle(Background, null,
                            new System.Windows.Rect(TileWidthLeft - 0.5, TileHeightTop - 0.5,
                            w - TileWidthLeft - TileWidthRight + 0.5, h - TileHeightTop - TileHeightBottom + 0.5));
                    }

                    // This section takes whatever was set for the sides and corners of the control
                    // and draws the "scaled" images.
                    BitmapImage image = null;

                    #region Top-Left
                    // A null or non-bitmap value leaves image null, so reading PixelWidth throws,
                    // the catch below ends the render, and the remaining pieces are not drawn.
                    image = TopLeft as BitmapImage;
                    // Corner placement uses the tile sizes but corner size uses the image's
                    // pixels, so the pieces only line up when each tile size equals the matching
                    // corner image's pixel width or height.
                    DrawImage(drawingContext, image,
                        new System.Windows.Rect(0, 0, image.PixelWidth, image.PixelHeight), // Draw from source location
                        new System.Windows.Rect(0, 0, image.PixelWidth, image.PixelHeight), // Draw to target coordinates
                        TileMode.None);
                    #endregion

                    #region Left
                    image = Left as BitmapImage;
                    // Sides keep the image's pixel width and stretch vertically over the space
                    // between the top and bottom tiles. Any mode other than None sends the piece
                    // down the brush path in DrawImage.
                    DrawImage(drawingContext, image,
                        new System.Windows.Rect(0, 0, image.PixelWidth, image.PixelHeight), // Draw from source location
                        new System.Windows.Rect(0, TileHeightTop, image.PixelWidth, h - (TileHeightTop + TileHeightBottom)),       // Draw to target coordinates
                        TileMode.FlipY);
                    #endregion

                    #region Bottom-Left
                    image = BottomLeft as BitmapImage;
                    // Anchored at h minus the bottom tile height, so a bottom-left image taller
                    // than that tile runs past the control's lower edge.
                    DrawImage(drawingContext, image,
                        new System.Windows.Rect(0, 0, image.PixelWidth, image.PixelHeight), // Draw from source location
                        new System.Windows.Rect(0, h - TileHeightBottom, image.PixelWidth, image.PixelHeight),                // Draw to target coordinates
                        TileMode.None);
                    #endregion

                    #region Bottom
                    image = Bottom as BitmapImage;
                    // The bottom strip stretches horizontally across w minus both side tiles while
                    // keeping the image's own pixel height.
                    DrawImage(drawingContext, image,
                        new System.Windows.Rect(0, 0, image.PixelWidth, image.PixelHeight), //Draw from source location
                        new System.Windows.Rect(TileWidthLeft, h-TileHeightBottom, w-(TileWidthLeft+TileWidthRight), image.PixelHeight),           // Draw to target coordinates
                        TileMode.FlipX);
                    #endregion

                    #region Bottom-Right
                    image = BottomRight as BitmapImage;
                    // The right-hand pieces are anchored at w minus the right tile width and the
                    // bottom ones at h minus the bottom tile height, so they follow the control as
                    // it resizes.
                    DrawImage(drawingContext, image, 
                        new System.Windows.Rect(0, 0, image.PixelWidth, image.PixelHeight), // Draw from source location
                        new System.Windows.Rect(w - TileWidthRight, h - TileHeightBottom, image.PixelWidth, image.PixelHeight),   // Draw to target coordinates
                        TileMode.None);
                    #endregion

                    #region Right
                    image = Right as BitmapImage;
                    DrawImage(drawingContext, image,
                        new System.Windows.Rect(0, 0, image.PixelWidth, image.PixelHeight), // Draw from source location
                        new System.Windows.Rect(w - TileWidthRight, TileHeightTop, image.PixelWidth, h-(TileHeightTop+TileHeightBottom)),  // Draw to target coordinates
                        TileMode.FlipY);
                    #endregion

                    #region Top-Right
                    image = TopRight as BitmapImage;
                    DrawImage(drawingContext, image,
                        new System.Windows.Rect(0, 0, image.PixelWidth, image.PixelHeight), // Draw from source location
                        new System.Windows.Rect(w - TileWidthRight, 0, image.PixelWidth, image.PixelHeight),                 // Draw to target coordinates
                        TileMode.None);
                    #endregion

                    #region Top
                    image = Top as BitmapImage;
                    DrawImage(drawingContext, image,
                        new System.Windows.Rect(0, 0, image.PixelWidth, image.PixelHeight), //Draw from source location
                        new System.Windows.Rect(TileWidthLeft, 0, w-(TileWidthLeft+TileWidthRight), image.PixelHeight),              // Draw to target coordinates
                        TileMode.FlipX);
                    #endregion
                }

                // Removes the guideline set pushed above.
                drawingContext.Pop();            
            }
            catch {
            }
        }
        /// <summary>
        /// Draws one piece into its target rectangle. The source rectangle is used only for the
        /// size check; the whole image is always drawn.
        /// </summary>
        private void DrawImage(DrawingContext drawingContext, ImageSource imageSource, Rect imageRect, Rect elementRect, TileMode tileMode) {
            // Empty or negative rectangles are skipped, so a control shorter than its top and
            // bottom tiles simply loses its side strips. Example: h=12 with both tiles at 8 gives
            // a side height of -4.
            if (imageRect.Width <= 0 || imageRect.Height <= 0 || elementRect.Width <= 0 || elementRect.Height <= 0)
                return;
            // None draws the image scaled straight into the rectangle.
            if (tileMode == TileMode.None)
                drawingContext.DrawImage(imageSource, elementRect);
            else {
                // The tile mode is not set on this brush, so the brush keeps its default Fill
                // stretch and the image is stretched over the rectangle rather than tiled or
                // flipped.
                ImageBrush b = new ImageBrush(imageSource);
                b.Freeze();
                drawingContext.DrawRectangle(b, null, elementRect);
            }
        }
        /// <summary>
        /// Brush for the inner rectangle. When it is null the center is left unpainted.
        /// </summary>
        public Brush Background {
            get { return GetValue(BackgroundProperty) as Brush; }
            set { SetValue(BackgroundProperty, value); }
        }
        /// <summary>
        /// Each image property is typed as ImageSource, but OnRender only works when a BitmapImage
        /// is assigned.
        /// </summary>
        public ImageSource TopLeft {
            get { return GetValue(TopLeftProperty) as ImageSource; }
            set { SetValue(TopLeftProperty, value); }
        }
        public ImageSource Left {
            get { return GetValue(LeftProperty) as ImageSource; }
            set { SetValue(LeftProperty, value); }
        }
        public ImageSource BottomLeft {
            get { return GetValue(BottomLeftProperty) as ImageSource; }
            set { SetValue(BottomLeftProperty, value); }
        }
        public ImageSource Bottom {
            get { return GetValue(BottomProperty) as ImageSource; }
            set { SetValue(BottomProperty, value); }
        }
        public ImageSource BottomRight {
            get { return GetValue(BottomRightProperty) as ImageSource; }
            set { SetValue(BottomRightProperty, value); }
        }
        public ImageSource Right {
            get { return GetValue(RightProperty) as ImageSource; }
            set { SetValue(RightProperty, value); }
        }
        public ImageSource TopRight {
            get { return GetValue(TopRightProperty) as ImageSource; }
            set { SetValue(TopRightProperty, value); }
        }
        public ImageSource Top {
            get { return GetValue(TopProperty) as ImageSource; }
            set { SetValue(TopProperty, value); }
        }
        /// <summary>
        /// The four tile sizes set the seam positions and the side strip lengths. They default to
        /// 0, which puts the seams on the control's outer edges.
        /// </summary>
        public double TileWidthLeft {
            get { return (double)GetValue(TileWidthLeftProperty); }
            set { SetValue(TileWidthLeftProperty, value); }
        }
        public double TileWidthRight {
            get { return (double)GetValue(TileWidthRightProperty); }
            set { SetValue(TileWidthRightProperty, value); }
        }
        public double TileHeightTop {
            get { return (double)GetValue(TileHeightTopProperty); }
            set { SetValue(TileHeightTopProperty, value); }
        }
        public double TileHeightBottom {
            get { return (double)GetValue(TileHeightBottomProperty); }
            set { SetValue(TileHeightBottomProperty, value); }
        }
        /// <summary>
        /// The image and brush properties are registered with AffectsRender, so assigning a new
        /// value repaints the control.
        /// </summary>
        public static readonly DependencyProperty TopLeftProperty = DependencyProperty.Register("TopLeft", typeof(ImageSource), typeof(NineGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty LeftProperty = DependencyProperty.Register("Left", typeof(ImageSource), typeof(NineGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BottomLeftProperty = DependencyProperty.Register("BottomLeft", typeof(ImageSource), typeof(NineGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BottomProperty = DependencyProperty.Register("Bottom", typeof(ImageSource), typeof(NineGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BottomRightProperty = DependencyProperty.Register("BottomRight", typeof(ImageSource), typeof(NineGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty RightProperty = DependencyProperty.Register("Right", typeof(ImageSource), typeof(NineGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty TopRightProperty = DependencyProperty.Register("TopRight", typeof(ImageSource), typeof(NineGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty TopProperty = DependencyProperty.Register("Top", typeof(ImageSource), typeof(NineGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(NineGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The tile sizes are registered without metadata, so changing one does not by itself
        /// trigger a new render the way the image properties do.
        /// </summary>
        public static readonly DependencyProperty TileWidthRightProperty = DependencyProperty.Register("TileWidthRight", typeof(double), typeof(NineGrid));
        public static readonly DependencyProperty TileWidthLeftProperty = DependencyProperty.Register("TileWidthLeft", typeof(double), typeof(NineGrid));
        public static readonly DependencyProperty TileHeightTopProperty = DependencyProperty.Register("TileHeightTop", typeof(double), typeof(NineGrid));
        public static readonly DependencyProperty TileHeightBottomProperty = DependencyProperty.Register("TileHeightBottom", typeof(double), typeof(NineGrid));
    }
}
