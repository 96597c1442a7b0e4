using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TORVALIX.Messaging;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Data.Documents.Structure;
using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Data.Documents.Rendering.Xps
{
    /// <summary>
    /// Renders pages of a document that can be accessed via an XpsDocumentAccess.
    /// </summary>
    public sealed class XpsPageRenderer : IPageRenderer, IDisposable
    {
        XpsDocumentAccess _xpsDocumentAccess;

        /// <summary>
        /// Gets the DocumentStructure for the document, providing
        /// page annotations for sentences, words and blocks.
        /// </summary>
        public IDocumentStructure DocumentStructure
        {
            get { return _xpsExtensions; }
        }

        /// <summary>
        /// Gets the number of parts the document consists of.
        /// </summary>
        public int PartCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the XpsPageRenderer class for a XpsDocumentAccess object.
        /// </summary>
        /// <param name="xpsDocumentAccess">The XpsDocumentAccess to use for accessing the document pages.</param>
        public XpsPageRenderer(XpsDocumentAccess xpsDocumentAccess)
        {
            _xpsDocumentAccess = xpsDocumentAccess;
            // When there is more than one page, the page size is taken from the second page (index
            // 1), not the first. That one size is then used for every page, both in the memory
            // estimate and in rendering.
            this.PartCount = _xpsDocumentAccess.PageCount;
            if (PartCount > 1)
            {
                PageSize = _xpsDocumentAccess.GetPageSize(1);
            }
            else
            {
                PageSize = _xpsDocumentAccess.GetPageSize(0);
            }
            _xpsExtensions = new XpsExtensions();
            _xpsExtensions.Open(xpsDocumentAccess);
            IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            // Publishing the extensions lets subscribers receive the document structure for this
            // document.
            eventAggregator.Publish(_xpsExtensions);
        }

        /// <summary>
        /// Gets the size of the page.
        /// </summary>
        public Size? PageSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the memory consumption for one page.
        /// </summary>
        /// <param name="outputScale">The output scaling factor.</param>
        /// <returns>The memory consumption.</returns>
        public long GetPageMemoryConsumption(double outputScale)
        {
            Size pageSize = PageSize.GetValueOrDefault();
            // Each dimension is clamped to at least 1 pixel. This keeps a zero scale or an unset
            // PageSize from producing an empty bitmap size.
            int width = Math.Max(1, (int)Math.Round(pageSize.Width * outputScale));
            int height = Math.Max(1, (int)Math.Round(pageSize.Height * outputScale));
            // This estimate assumes 4 bytes per pixel. For example, a 600x800 page at scale 0.5
            // becomes 300x400 pixels, which is 480000 bytes.
            long memory = 4 * width * height;
            return memory;
        }

        XpsExtensions _xpsExtensions;

        /// <summary>
        /// Renders a single page.
        /// </summary>
        /// <param name="partIndex">The part number.</param>
        /// <param name="pageWithinPart">The page within the part.</param>
        /// <param name="outputScale">The scaling to apply when generating the output.</param>
        /// <param name="flowRenderingSettings">The rendering settings.</param>
        /// <returns>The rendered data.</returns>
        public System.Windows.Media.Imaging.BitmapSource RenderPage(int partIndex, int pageWithinPart, double outputScale, FlowRenderingSettings flowRenderingSettings)
        {
            BitmapSource bmp = null;
            // Once AbortRendering has run, nothing in this class clears the flag, so every later
            // call returns null.
            if (!_renderingAborted)
            {
                // Only partIndex selects the page that is drawn.
                int index = partIndex;
                var brush = CreateVisualBrush(index);
                var size = PageSize.GetValueOrDefault();
                var width = System.Math.Max(1, (int)Math.Round(size.Width * outputScale));
                var height = System.Math.Max(1, (int)Math.Round(size.Height * outputScale));
                var visual = new DrawingVisual();
                using (var drawingContext = visual.RenderOpen())
                {
                    drawingContext.DrawRectangle(brush, null, new Rect(0, 0, width, height));
                }

                try
                {
                    var renderTargetBitmap = new RenderTargetBitmap(width, height, 96d, 96d, PixelFormats.Default);
                    renderTargetBitmap.Render(visual);
                    // Freezing makes the bitmap read-only, so it can be used from threads other
                    // than the one that rendered it.
                    renderTargetBitmap.Freeze();
                    bmp = renderTargetBitmap;
                }
                catch (OutOfMemoryException)
                {
                    // When memory runs out, the method returns null instead of a bitmap. The
                    // second collection reclaims objects that were released by finalizers during
                    // the wait.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }

            return bmp;
        }

        /// <summary>
        /// Gets the cover image.
        /// </summary>
        /// <returns>The cover image.</returns>
        public BitmapSource GetCover()
        {
            // The cover is the first page rendered at half scale.
            return RenderPage(0, 0, 0.5, FlowRenderingSettings.DefaultSettings);
        }

        /// <summary>
        /// Aborts rendering any ongoing tasks.
        /// </summary>
        public void AbortRendering()
        {
            _renderingAborted = true;
        }

        bool _renderingAborted;

        /// <summary>
        /// Releases all used resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                AbortRendering();
                _xpsDocumentAccess = null;
                this.PartCount = 0;
                PageSize = null;
            }
        }

        VisualBrush CreateVisualBrush(int pageNumber)
        {
            Size pageSize = new Size();

            try
            {
                // GetPage is called by page index. When it returns null, the size stays 0x0 and
                // the brush gets an empty viewbox.
                var _pageContainer = _xpsDocumentAccess.GetPage(pageNumber);
                if (_pageContainer != null)
                {
                    pageSize = new Size(_pageContainer.Width, _pageContainer.Height);

                    // The page is not part of a live visual tree, so layout must run manually
                    // before a VisualBrush can paint it.
                    _pageContainer.Measure(pageSize);
                    _pageContainer.Arrange(new Rect(pageSize));
                    _pageContainer.UpdateLayout();
                }

                VisualBrush _brush = new VisualBrush(_pageContainer);
                // An absolute viewbox in page units lets the brush stretch the whole page onto the
                // scaled target rectangle.
                _brush.Viewbox = new Rect(0, 0, pageSize.Width, pageSize.Height);
                _brush.ViewboxUnits = BrushMappingMode.Absolute;

                return _brush;
            }
            catch (Exception ex)
            {
                // Any failure while loading or laying out the page becomes an error page instead
                // of an exception.
                return CreateBrushForError(ex);
            }
        }

        VisualBrush CreateBrushForError(Exception exception)
        {
            // The error page uses the common page size, so it fills the same area that a normal
            // page would.
            var pageSize = PageSize.GetValueOrDefault();
            var textBlock = new TextBlock
            {
                Text = exception.ToString(),
                TextWrapping = TextWrapping.Wrap,
                Foreground = Brushes.Black,
                Margin = new Thickness(10),
            };

            var border = new Border
            {
                Background = Brushes.White,
                Width = pageSize.Width,
                Height = pageSize.Height,
                Child = textBlock,
            };

            // The border is not in a visual tree, so it must be measured and arranged here, or the
            // brush would draw nothing.
            border.Measure(pageSize);
            border.Arrange(new Rect(pageSize));

            VisualBrush _brush = new VisualBrush(border);
            _brush.Viewbox = new Rect(0, 0, pageSize.Width, pageSize.Height);
            _brush.ViewboxUnits = BrushMappingMode.Absolute;

            return _brush;
        }
    }
}
