/*
 * Renders a three-leaf 3D page flip into a Viewport3DVisual and maps points on screen back to page
 * coordinates. The constructor builds the camera, the lights, three LeafVisuals (each with front
 * and back material groups holding a page bitmap, a selection brush and a read-along brush) and
 * the per-leaf deformation streams. Render splits a fractional page number into an even base page
 * and a flip fraction. It then fits the camera to the visible width, assigns bitmaps to every leaf
 * face, bends the leaves for that fraction, and redraws the read-along outline. The pageNumbers
 * table records which page each face shows, and HighlightReadAlongRect and
 * ElementToPageCoordinates both depend on Render having filled it.
 */
using System;
using System.Linq;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Media3D;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using TORVALIX.Data;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    /// <summary>
    /// Provides transition animation for double-paged flip style reading.
    /// This involves three pages (A, B, and C) where A is the left page on a right-to-left book,
    /// or the right page on a left-to-right book, and C is adjacent to it.
    /// The middle page, B, contains the leaf which is behind both pages
    /// on a right-to-left book, or in front of both pages on a left-to-right book.
    /// In all cases time proceeds from left to right, so when a flip transition executes,
    /// C moves towards B.
    /// A: pageLeft -> pageRight (right-to-left) or pageRight -> pageLeft (left-to-right)
    /// B: leaf = [pageRight', pageLeft'] (right-to-left) or [pageLeft', pageRight'] (left-to-right)
    ///    primaryPage = pageRight (right-to-left) or pageLeft (left-to-right)
    ///    secondaryPage = pageLeft' (right-to-left) or pageRight (left-to-right)
    ///    Note that both ' pages (pageLeft' and pageRight') are actually the same page;
    ///    but the primary one is reversed and the secondary one is not.
    /// C: pageRight -> pageLeft (right-to-left) or pageLeft -> pageRight (left-to-right)
    /// The page animation takes place deforming each page in [A, B.primaryPage, B.secondaryPage, C],
    /// and transitioning pages between C and B.secondaryPage, and positioning B.primaryPage accordingly.
    /// </summary>
    public class FlipTransition : TransitionBase
    {
        public override Visual VisualChild
        {
            // Returns the viewport created in the constructor, which holds the lights and all
            // three leaves.
            get { return viewport3Dvisual; }
        }

        public override Thickness Margin
        {
            // The 50-unit top and bottom margins are subtracted when AutoSelect sizes the page and
            // when the camera is fitted.
            get { return new Thickness(0.0, 50.0, 0.0, 50.0); }
        }

        public override double AnimationDuration
        {
            get { return 1.0; }
        }

        private static readonly double fieldOfView = 45;
        /// <summary>
        /// tan(22.5°) ≈ 0.4142, cached so the camera distance can be computed as half the needed
        /// extent divided by this value.
        /// </summary>
        private static readonly double tangentOfHalfFieldOfView = Math.Tan(fieldOfView / 2.0 * Math.PI / 180.0);

        private Viewport3DVisual viewport3Dvisual;
        /// <summary>
        /// Leaves are indexed by position; the same index selects their page numbers, deformation
        /// stream and materials.
        /// </summary>
        private LeafVisual[] leafVisuals = new LeafVisual[3];
        /// <summary>
        /// Holds [leaf, face] → the page shown, where face 0 is the front and face 1 is the back.
        /// The front starts at MaxValue and the back at MinValue. Until Render runs, no face
        /// matches a real page and every hit test is rejected.
        /// </summary>
        private int[,] pageNumbers = new int[3, 2];
        /// <summary>
        /// Positions inside each MaterialGroup's children; they must match the order in which the
        /// constructor adds the three brushes.
        /// </summary>
        private int pageBrushIndex, selectionBrushIndex, readAlongBrushIndex;
        /// <summary>
        /// Mirrors a brush horizontally about x = 0.5 in its relative coordinates, so a face seen
        /// from behind reads the right way round.
        /// </summary>
        private ScaleTransform reversedPageTransform;

        /// <summary>
        /// Holds one definition per leaf, looked up by leaf index in SetPageDeformationVectors.
        /// </summary>
        public VectorStreamDefinitionCollection VectorStreams { get; set; }

        public FlipTransition(PageCanvas pageCanvas) : base(pageCanvas)
        {
            // Fills VectorStreams, which every later Render call reads.
            InitializeVectorStreams();
            // Only the up direction and field of view are fixed here; SetupVisualsAndCamera sets
            // position, look direction and far plane on each Render.
            Camera camera = new PerspectiveCamera { UpDirection = new Vector3D(0, 1, 0), FieldOfView = fieldOfView };
            viewport3Dvisual = new Viewport3DVisual { Camera = camera };

            // Create lights
            Model3DGroup group = new Model3DGroup();
            // A dim ambient light keeps faces turned away from the directional light from going
            // black.
            group.Children.Add(new AmbientLight(Color.FromRgb(64, 64, 64)));
            // Light travels toward +x, down and into the screen, so leaves curling toward the
            // viewer pick up shading.
            group.Children.Add(new DirectionalLight(Color.FromRgb(192, 192, 192), new Vector3D(1, -1, -4)));
            ModelVisual3D modelVisual = new ModelVisual3D { Content = group };
            viewport3Dvisual.Children.Add(modelVisual);

            for (int i = 0; i < 3; i++)
            {
                // These placeholder sizes are replaced from the page size on every Render. Slices
                // also sets how many deformation vectors are sampled per edge.
                LeafVisual leafVisual = new LeafVisual
                {
                    Slices = 48,
                    Stacks = 24,
                    UpperLeft = new Point3D(0.0, 1.0, 0.0),
                    LowerLeft = new Point3D(0.0, -1.0, 0.0),
                    LeafWidth = 1.0,
                };

                MaterialGroup materialGroup = new MaterialGroup();
                // Child order must stay page, selection, read-along so that the brush index fields
                // address the right brush.
                materialGroup.Children.Add(new DiffuseMaterial(new ImageBrush())); // page bitmap
                // The absolute 0–100 viewbox lets overlay drawings use percent-of-page
                // coordinates, which HighlightReadAlongRect converts to.
                materialGroup.Children.Add(new DiffuseMaterial(new DrawingBrush { Viewbox = new Rect(0, 0, 100, 100), ViewboxUnits = BrushMappingMode.Absolute })); // selection box
                materialGroup.Children.Add(new DiffuseMaterial(new DrawingBrush { Viewbox = new Rect(0, 0, 100, 100), ViewboxUnits = BrushMappingMode.Absolute })); // read-along rectangle
                leafVisual.Material = materialGroup;

                // The back face gets its own separate group, so the two sides of a leaf can show
                // different pages.
                materialGroup = new MaterialGroup();
                materialGroup.Children.Add(new DiffuseMaterial(new ImageBrush()));
                materialGroup.Children.Add(new DiffuseMaterial(new DrawingBrush { Viewbox = new Rect(0, 0, 100, 100), ViewboxUnits = BrushMappingMode.Absolute }));
                materialGroup.Children.Add(new DiffuseMaterial(new DrawingBrush { Viewbox = new Rect(0, 0, 100, 100), ViewboxUnits = BrushMappingMode.Absolute }));
                leafVisual.BackMaterial = materialGroup;

                reversedPageTransform = new ScaleTransform(-1, 1, 0.5, 0);
                reversedPageTransform.Freeze();

                pageBrushIndex = 0;
                selectionBrushIndex = 1;
                readAlongBrushIndex = 2;

                leafVisuals[i] = leafVisual;
                // Sentinels that match no real page number.
                pageNumbers[i, 0] = Int32.MaxValue;
                pageNumbers[i, 1] = Int32.MinValue;
                viewport3Dvisual.Children.Add(leafVisual);
            }
        }

        /// <summary>
        /// pageNumber is fractional: the part between an even page and the next whole page is the
        /// flip progress, and the part after that slides the view.
        /// </summary>
        public override bool Render(DrawingContext drawingContext, double pageNumber, PageLayout pageLayout)
        {
            bool result = true;

            // Handle case where we have no pages to render
            if (PageCanvas.PageCount == 0) return result;

            // Rounds down to an even page, e.g. 4.3 → 4 and 5.6 → 4.
            int basePageNumber = (int)Math.Floor(pageNumber / 2.0) * 2;
            // The flip runs while pageNumber is within one page of the base and then holds at 1,
            // e.g. 4.3 → 0.3 and 5.6 → 1.0.
            double timeFraction = Math.Min(pageNumber - basePageNumber, 1.0);

            // Falls from 1 to 0 during the flip and rises back toward 1 over the next page, e.g.
            // 4.3 → 0.7 and 5.5 → 0.5.
            double voffset = Math.Max(0, pageNumber - basePageNumber - 1.0) + 1 - timeFraction;
            double pageWidth; // amount of room on the screen in the units of the flip transition (that is 1.0 == one page width)
            switch (pageLayout)
            {
                case PageLayout.SinglePage:
                    pageWidth = 1.0;
                    break;
                case PageLayout.AutoSelect:
                    Size pageSize = PageCanvas.PageSize;
                    double pageAspectRatio = pageSize.Width / pageSize.Height;
                    // Both ratios exclude the margins. pageWidth is how many pages fit across,
                    // clamped to [1, 2], e.g. a page ratio of 0.75 in a 1.2 view gives 1.6.
                    double viewAspectRatio = (PageCanvas.ActualWidth - Margin.Left - Margin.Right) / (PageCanvas.ActualHeight - Margin.Top - Margin.Bottom);

                    // The minimum aspect ratio is 1.0 (not 2.0) to preserve the existing behavior (for DTB)
                    pageWidth = Math.Max(1.0, Math.Min(viewAspectRatio / pageAspectRatio, 2.0));
                    break;
                case PageLayout.DoublePage:
                default:
                    // Any unlisted layout shows two pages.
                    pageWidth = 2.0;
                    break;
            }

            // ensure the book fits exactly into the viewport
            double viewportXAdjust = -1 * (1 - voffset) + (1 - pageWidth) * voffset;

            // update the visuals and page materials
            double visiblePageLeft = viewportXAdjust;
            // The visible range is in page widths. With width 2 it stays [-1, 1]. With width 1 it
            // slides from [0, 1] at voffset 1 to [-1, 0] at voffset 0.
            double visiblePageRight = visiblePageLeft + pageWidth;
            // Must run before SetPageDeformationVectors, which scales leaves 0 and 2 from the
            // width set here for leaf 1.
            SetupVisualsAndCamera(visiblePageLeft, visiblePageRight);

            for (int iPage = 0; iPage < 3; iPage++)
            {
                // Leaf i shows base+2i−2 on the front and base+2i−1 on the back; with base 4 that
                // gives 2/3, 4/5 and 6/7. Only back faces get mirrored.
                bool success1 = SetPageMaterial(iPage, basePageNumber + 2 * iPage - 2, true, false);
                bool success2 = SetPageMaterial(iPage, basePageNumber + 2 * iPage - 1, false, false);
                // A missing bitmap on leaf 0's front or leaf 2's back does not make Render return
                // false; any other in-range page without a bitmap does.
                result = result && (success1 || iPage == 0) && (success2 || iPage == 2);
            }
            SetPageDeformationVectors(timeFraction);
            // The argument is always true here, so back-face outlines are always mirrored.
            HighlightReadAlongRect(true);

            return result;
        }

        private void SetupVisualsAndCamera(double visiblePageLeft, double visiblePageRight)
        {
            // The cast relies on the constructor having installed a PerspectiveCamera.
            PerspectiveCamera camera = viewport3Dvisual.Camera as PerspectiveCamera;

            // page sizes in 3D space
            double pageWidth = PageCanvas.PageSize.Width / 100.0;
            // 100 page units become one 3D unit.
            double pageHeight = PageCanvas.PageSize.Height / 100.0;

            for (int iPage = 0; iPage < 3; iPage++)
            {
                // Each leaf is centred vertically on y = 0 with its left edge on x = 0.
                leafVisuals[iPage].UpperLeft = new Point3D(0, pageHeight / 2, 0);
                leafVisuals[iPage].LowerLeft = new Point3D(0, -pageHeight / 2, 0);
                leafVisuals[iPage].LeafWidth = pageWidth;
            }

            // aspect ratio of the 3D space
            double viewAspectRatio = PageCanvas.ActualWidth / PageCanvas.ActualHeight;

            // horizontal and vertical margin factors
            double hfactor = Math.Max(1, PageCanvas.ActualWidth - Margin.Left - Margin.Right) / PageCanvas.ActualWidth;
            // Gives the fraction of the canvas left after margins, with at least 1 pixel, e.g. a
            // height of 600 gives 500/600 ≈ 0.833.
            double vfactor = Math.Max(1, PageCanvas.ActualHeight - Margin.Top - Margin.Bottom) / PageCanvas.ActualHeight;

            // size of the view in 3D space with reserved margins
            double visibleLeft = visiblePageLeft * pageWidth;
            double visibleRight = visiblePageRight * pageWidth;
            double visibleWidthNeeded = (visibleRight - visibleLeft) / hfactor;
            // Height is converted to a width equivalent through the aspect ratio, because WPF's
            // PerspectiveCamera.FieldOfView is horizontal; both needs can then be compared
            // directly.
            double visibleHeightNeeded = pageHeight / vfactor * viewAspectRatio;

            // distance to the camera which provides visibility of the whole size
            double distanceToCamera = 0.5 * Math.Max(visibleWidthNeeded, visibleHeightNeeded) / tangentOfHalfFieldOfView;

            // The camera centres on the visible range; for example, a needed width of 2 puts it
            // about 0.5·2/0.4142 ≈ 2.41 units away.
            double centerX = (visibleLeft + visibleRight) / 2.0;
            camera.Position = new Point3D(centerX, 0.0, distanceToCamera);
            camera.LookDirection = new Vector3D(0, 0, -1.0);
            // A far plane at twice the distance keeps leaves near z = 0, including their curled
            // parts, inside the view volume.
            camera.FarPlaneDistance = 2.0 * distanceToCamera;
        }

        // Return false if pageNumber is valid but doesn't yet have a corresponding bitmap
        private bool SetPageMaterial(int iPage, int pageNumber, bool isFront, bool isReversed)
        {
            int iFace = isFront ? 0 : 1;
            // The bitmap can be null (an in-range page without one yields false below);
            // out-of-range pages are still assigned.
            BitmapSource pageBitmap = PageCanvas.GetPageBitmap(PageCanvas.GetPageReference(pageNumber));
            
            if (isFront)
            {
                // For the front, isFront == isReversed is false when isReversed is false, so no
                // mirroring; for the back it is true.
                InitializeMaterialGroup(leafVisuals[iPage].Material, pageBitmap, isFront == isReversed);
            }
            else
            {
                InitializeMaterialGroup(leafVisuals[iPage].BackMaterial, pageBitmap, isFront == isReversed);
            }
            // The number is recorded even when out of range or without a bitmap, so highlight and
            // hit tests see what this face stands for.
            pageNumbers[iPage, iFace] = pageNumber;

            return (pageNumber < 0 || pageNumber >= PageCanvas.PageCount || pageBitmap != null);
        }

        private void InitializeMaterialGroup(Material material, BitmapSource pageBitmap, bool isReversed)
        {
            MaterialGroup materialGroup = material as MaterialGroup;
            // These casts assume the group layout built in the constructor.
            ImageBrush imageBrush = ((DiffuseMaterial)materialGroup.Children[pageBrushIndex]).Brush as ImageBrush;
            imageBrush.ImageSource = pageBitmap;
            // Overlay drawings are cleared on every assignment; HighlightReadAlongRect redraws the
            // read-along outline after this.
            imageBrush.Transform = isReversed ? reversedPageTransform : null;
            (((DiffuseMaterial)materialGroup.Children[selectionBrushIndex]).Brush as DrawingBrush).Drawing = null;
            (((DiffuseMaterial)materialGroup.Children[readAlongBrushIndex]).Brush as DrawingBrush).Drawing = null;
        }

        private void SetPageDeformationVectors(double timeFraction)
        {
            for (int iPage = 0; iPage < 3; iPage++)
            {
                // Samples each edge's stream at the flip fraction, one vector set per slice.
                leafVisuals[iPage].UpperVectors = VectorStreams[iPage].Upper.GetVectors(timeFraction, leafVisuals[iPage].Slices);
                leafVisuals[iPage].LowerVectors = VectorStreams[iPage].Lower.GetVectors(timeFraction, leafVisuals[iPage].Slices);
            }

            // Adjust leaf width a tiny bit to avoid shading problems when leaf is at very front or back
            leafVisuals[0].LeafWidth = (1.0 - timeFraction * 0.01) * leafVisuals[1].LeafWidth;
            // These widths trace a small offset between the leaves: at fraction 0, leaf 0 is full
            // width and leaf 2 is 0.99 of it; at 0.5 both are 0.995; at 1 they swap.
            leafVisuals[2].LeafWidth = (0.99 + timeFraction * 0.01) * leafVisuals[1].LeafWidth;
        }

        /// <summary>
        /// Places a two-pixel-tone outline on whichever faces show the page being read and clears
        /// it from all other faces. isDoublePage mirrors the outline on back faces.
        /// </summary>
        private void HighlightReadAlongRect(bool isDoublePage)
        {
            // With no page being read, the overlays stay as Render's material reset left them.
            if (PageCanvas.PageReadingInProgress.IsInvalid) return;

            for (int iSide = 0; iSide < 2; iSide++)
            {
                for (int iPage = 0; iPage < 3; iPage++)
                {
                    // Every face is checked, so one page number can match a face on more than one
                    // leaf.
                    if (PageCanvas.GetPageNumber(PageCanvas.PageReadingInProgress) == pageNumbers[iPage, iSide])
                    {
                        if (PageCanvas.HighlightRect.IsEmpty)
                        {
                            SetDrawingBrushDrawing(iPage, iSide == 0, readAlongBrushIndex, null);
                        }
                        else
                        {
                            // convert from page coordinates to 3D page deformation coordinates
                            double left = 100.0 * PageCanvas.HighlightRect.X / PageCanvas.PageSize.Width;
                            // Converts page units to the brush's 0–100 viewbox, e.g. X 150 on a
                            // 600-wide page → 25.
                            double top = 100.0 * PageCanvas.HighlightRect.Y / PageCanvas.PageSize.Height;
                            double width = 100.0 * PageCanvas.HighlightRect.Width / PageCanvas.PageSize.Width;
                            double height = 100.0 * PageCanvas.HighlightRect.Height / PageCanvas.PageSize.Height;
                            if (isDoublePage && iSide == 1)
                            {
                                // Back faces show mirrored bitmaps, so the outline is mirrored
                                // too, e.g. left 25, width 10 → 65.
                                left = 100.0 - left - width;
                            }

                            // This rectangle is the inside border
                            Rect rect1 = new Rect(left, top, width, height);
                            // For example, (25, 10, 10, 5) inflates to (24.5, 9.5, 11, 6) and
                            // shifts to (24.25, 9.25); the white copy below then shifts to (24.75,
                            // 9.75), so the two 0.5-wide pens sit side by side.
                            rect1.Inflate(0.5, 0.5);
                            rect1.Offset(-0.25, -0.25);

                            DrawingGroup drawingGroup = new DrawingGroup();
                            GeometryDrawing drawing = new GeometryDrawing
                            {
                                Geometry = new RectangleGeometry(rect1),
                                Pen = new Pen(Brushes.Black, 0.5)
                            };
                            drawingGroup.Children.Add(drawing);

                            // This rectangle is the outside border
                            rect1.Offset(0.5, 0.5);
                            drawing = new GeometryDrawing
                            {
                                Geometry = new RectangleGeometry(rect1),
                                Pen = new Pen(Brushes.White, 0.5)
                            };
                            drawingGroup.Children.Add(drawing);

                            SetDrawingBrushDrawing(iPage, iSide == 0, readAlongBrushIndex, drawingGroup);
                        }
                    }
                    else
                    {
                        SetDrawingBrushDrawing(iPage, iSide == 0, readAlongBrushIndex, null);
                    }
                }
            }
        }

        /// <summary>
        /// Only leaf 0's back face and leaf 1's front face resolve to a page; with base 4 these are
        /// pages 3 and 4. Both outputs are reset first, so every false return leaves them invalid.
        /// </summary>
        public override bool ElementToPageCoordinates(Point elementPosition, out PageReference pageReference, out Point positionWithinPage)
        {
            pageReference = PageReference.Invalid;
            positionWithinPage = new Point();

            HitTestResult hitTestResult = VisualTreeHelper.HitTest(viewport3Dvisual, elementPosition);
            RayMeshGeometry3DHitTestResult rayHit = hitTestResult as RayMeshGeometry3DHitTestResult;
            // Hits that are not on a mesh, or not on one of these visuals, are rejected.
            if (rayHit == null) return false;
            ModelVisualBase geometryHit = rayHit.VisualHit as ModelVisualBase;
            if (geometryHit == null) return false;

            int iPage = 0;
            // If no leaf matches, iPage ends at 3 and is rejected below.
            for (iPage = 0; iPage < 3; iPage++)
            {
                if (geometryHit == leafVisuals[iPage]) break;
            }
            if (iPage != 0 && iPage != 1) return false;
            // 1 − iPage picks the back face for leaf 0 and the front face for leaf 1.
            int pageNumber = pageNumbers[iPage, 1 - iPage];
            // Also rejects the sentinels set in the constructor.
            if (pageNumber < 0 || pageNumber > PageCanvas.PageCount - 1) return false;
            pageReference = PageCanvas.GetPageReference(pageNumber);

            Point3D point = rayHit.PointHit;
            double xFraction = 0, yFraction = 0;
            if (geometryHit is Billboard)
            {
                Billboard billboard = geometryHit as Billboard;
                xFraction = (point.X - billboard.UpperLeft.Z) / (billboard.UpperRight.Z - billboard.UpperLeft.Z);
                yFraction = (point.Y - billboard.UpperLeft.Y) / (billboard.LowerLeft.Y - billboard.UpperLeft.Y);
            }
            else
            {
                LeafVisual leafVisual = geometryHit as LeafVisual;
                // SetupVisualsAndCamera puts UpperLeft.Z at 0, so this is X divided by the leaf
                // width.
                xFraction = (point.X - leafVisual.UpperLeft.Z) / leafVisual.LeafWidth;
                yFraction = (point.Y - leafVisual.UpperLeft.Y) / (leafVisual.LowerLeft.Y - leafVisual.UpperLeft.Y);
            }
            double x = xFraction * PageCanvas.PageSize.Width;
            if (iPage == 0)
            {
                // Leaf 0's fraction is negated and, in double layout, measured from the right
                // edge, e.g. −0.25 on a 600-wide page → 150 → 450.
                x = -x;
                if (  PageCanvas.ActualPageLayout == PageLayout.DoublePage)
                {
                    x = PageCanvas.PageSize.Width - x;
                }
            }
            // The fraction runs from the top edge (+height/2) toward the bottom edge (−height/2),
            // so page y grows downward.
            double y = yFraction * PageCanvas.PageSize.Height;
            positionWithinPage = new Point(x, y);

            return true;
        }

        private void SetDrawingBrushDrawing(int pageIndex, bool isFront, int brushIndex, Drawing drawing)
        {
            // Selects the front or back group of the leaf and replaces one overlay brush's
            // drawing; null removes it.
            ModelVisualBase modelVisualBase = leafVisuals[pageIndex];
            Material material = isFront ? modelVisualBase.Material : modelVisualBase.BackMaterial;
            MaterialGroup materialGroup = material as MaterialGroup;
            DiffuseMaterial diffuseMaterial = materialGroup.Children[brushIndex] as DiffuseMaterial;
            DrawingBrush drawingBrush = diffuseMaterial.Brush as DrawingBrush;
            drawingBrush.Drawing = drawing;
        }

        /// <summary>
        /// Builds one deformation definition per leaf in leaf order. Each VectorStream pairs a time
        /// with one offset per entry in Vectors.
        /// </summary>
        private void InitializeVectorStreams()
        {
            VectorStreamDeformation pageDeformation = new VectorStreamDeformation
            {
                Vectors = new Vector3DCollection
                {
                    new Vector3D(0.0, 0.0, 1.0),
                    new Vector3D(-1.0, 0.0, 0.0)
                },
                VectorStreams = new VectorStreamCollection
                {
                    new VectorStream { Time = 0.0, Offsets = new DoubleCollection { 0.0, 0.1 } },
                    new VectorStream { Time = 1.0, Offsets = new DoubleCollection { 0.0, 0.05 } }
                }
            };

            // These five direction vectors are shared by leaf 1's upper and lower edges, which
            // differ only in their keyframe times.
            Vector3DCollection vectors = new Vector3DCollection
            {
                new Vector3D(0.0, 0.0, 1.0), new Vector3D(1.0, 0.0, 0.0),
                new Vector3D(1.0, 0.0, 0.0), new Vector3D(0.0, 0.0, 1.0),
                new Vector3D(-1.0, 0.0, 0.0)
            };
            // Each offsets set has five entries, one per vector above.
            DoubleCollection offsets0 = new DoubleCollection { 0.0, 0.1, 1.0, 1.0, 1.0 };
            DoubleCollection offsets1 = new DoubleCollection { 0.0, 0.1, 0.85, 1.0, 1.0 };
            DoubleCollection offsets2 = new DoubleCollection { 0.0, 0.1, 0.70, 0.85, 1.0 };
            DoubleCollection offsets4 = new DoubleCollection { 0.0, 0.1, 0.15, 0.30, 0.45 };
            DoubleCollection offsets5 = new DoubleCollection { 0.0, 0.0, 0.0, 0.15, 0.30 };
            DoubleCollection offsets6 = new DoubleCollection { 0.0, 0.0, 0.0, 0.0, 0.1 };
            // Mirrors pageDeformation: the second vector points +x, and its offset rises from 0.05
            // to 0.1 instead of falling.
            VectorStreamDeformation midPageDeformation = new VectorStreamDeformation
            {
                Vectors = new Vector3DCollection
                {
                    new Vector3D(0.0, 0.0, 1.0),
                    new Vector3D(1.0, 0.0, 0.0)
                },
                VectorStreams = new VectorStreamCollection
                {
                    new VectorStream { Time = 0.0, Offsets = new DoubleCollection { 0.0, 0.05 } },
                    new VectorStream { Time = 1.0, Offsets = new DoubleCollection { 0.0, 0.1 } }
                }
            };
            // Order matters: entry i drives leaf i.
            VectorStreams = new VectorStreamDefinitionCollection
            {
                new VectorStreamDefinition
                {
                    // Both edges share one deformation, so they bend alike.
                    Upper = pageDeformation, Lower = pageDeformation
                },
                new VectorStreamDefinition
                {
                    Upper = new VectorStreamDeformation
                    {
                        Vectors = vectors,
                        VectorStreams = new VectorStreamCollection
                        {
                            new VectorStream { Time = 0.00, Offsets = offsets0 },
                            new VectorStream { Time = 0.05, Offsets = offsets1 },
                            new VectorStream { Time = 0.10, Offsets = offsets2 },
                            new VectorStream { Time = 0.80, Offsets = offsets4 },
                            new VectorStream { Time = 0.90, Offsets = offsets5 },
                            new VectorStream { Time = 1.00, Offsets = offsets6 }
                        }
                    },
                    Lower = new VectorStreamDeformation
                    {
                        Vectors = vectors,
                        VectorStreams = new VectorStreamCollection
                        {
                            new VectorStream { Time = 0.00, Offsets = offsets0 },
                            new VectorStream { Time = 0.15, Offsets = offsets1 },
                            new VectorStream { Time = 0.20, Offsets = offsets2 },
                            new VectorStream { Time = 0.85, Offsets = offsets4 },
                            new VectorStream { Time = 0.90, Offsets = offsets5 },
                            new VectorStream { Time = 1.00, Offsets = offsets6 }
                        }
                    }
                },
                new VectorStreamDefinition
                {
                    Upper = midPageDeformation,
                    Lower = midPageDeformation
                }
            };
        }
    }
}
