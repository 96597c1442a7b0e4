/*
 * Hosts a document's pages inside a WPF element and handles layout, rendering, zoom and pan, and
 * an inverted highlight that follows audio reading. Once the element is loaded and has a
 * DocumentSource, OpenDocumentIfReady creates a part cache and subscribes to its events and to
 * aggregator messages. The DocumentOpened handler then moves _state to Ready, and from that point
 * MeasureOverride and OnRender do real work. MeasureOverride picks the actual layout, computes
 * _pageScale and pushes the combined zoom, page and device scale to the cache. PageNumber changes
 * animate AnimatedPageNumber, which OnRender hands to the Transition. Zoom and pan animate the
 * scale and translate children of the RenderTransform, and _zoomLevel records the target zoom.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Messaging;
using Microsoft.Practices.ServiceLocation;

#endregion

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    /// <summary>
    /// Subclasses supply only RenderSelectionRegions. The two IEventSink interfaces receive
    /// aggregator messages only while a document is open: OpenDocumentIfReady subscribes to them
    /// and CloseDocument unsubscribes.
    /// </summary>
    public abstract class PageCanvasBase : FrameworkElement,
        IEventSink<AudioHighlightMessage>, IEventSink<ChangeViewFormatMessage>
    {
        #region Static constructor

        /// <summary>
        /// On the first use of this control, a table is initialized to perform
        /// inversion of gamma corrected pixels quickly.
        /// The inversion formula is v => (1-v^2.2)^(1/2.2).
        /// </summary>
        static PageCanvasBase()
        {
            // AffectsMeasure makes a new source trigger a fresh layout. The change callback moves
            // the Disposing handler to the new source and tries to open it.
            DocumentSourceProperty = DependencyProperty.Register(
                "DocumentSource", typeof(IDocumentSource), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    null, /* default value */
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnDocumentSourcePropertyChanged));

            // Binds two-way by default. Its change callback sets _prioritiesNeedUpdating, so the
            // next OnRender ranks cache work around this position.
            CurrentPositionProperty = DependencyProperty.Register(
                "CurrentPosition", typeof(TextPosition), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    TextPosition.Invalid, /* default value */
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    CurrentPositionPropertyChanged));

            // Binds two-way by default. The change callback snaps the value when fractional pages
            // are off and then animates AnimatedPageNumber towards it, or sets it directly.
            PageNumberProperty = DependencyProperty.Register(
                "PageNumber", typeof(double), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    0.0, /* default value */
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    PageNumberPropertyChanged));

            // Has no change callback. AffectsRender makes every animation tick run OnRender, which
            // passes this value to Transition.Render.
            AnimatedPageNumberProperty = DependencyProperty.Register(
                "AnimatedPageNumber", typeof(double), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    0.0, /* default value */
                    FrameworkPropertyMetadataOptions.AffectsRender));

            // This metadata gives no default, so the property starts as false and page numbers are
            // snapped until it is turned on.
            AllowFractionalPageProperty = DependencyProperty.Register(
                "AllowFractionalPage", typeof(bool), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(AllowFractionalPagePropertyChanged));

            // This is the requested layout. Automatic lets MeasureOverride choose between
            // DoublePage and Flow from the viewport shape.
            PageLayoutProperty = DependencyProperty.Register(
                "PageLayout", typeof(PageLayout), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    PageLayout.Automatic, /* default value */
                    FrameworkPropertyMetadataOptions.AffectsMeasure,
                    PageLayoutPropertyChanged));

            // Written only by MeasureOverride. Its change callback re-runs PageNumberChanged, so
            // the current page is snapped again under the new layout's rules.
            ActualPageLayoutPropertyKey = DependencyProperty.RegisterReadOnly(
                "ActualPageLayout", typeof(PageLayout), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    ActualPageLayoutPropertyChanged));
            ActualPageLayoutProperty = ActualPageLayoutPropertyKey.DependencyProperty;

            // Written by the two measure helpers: 2 for a double page or a fully shown full
            // spread, otherwise 1.
            FullyVisiblePageCountPropertyKey = DependencyProperty.RegisterReadOnly(
                "FullyVisiblePageCount", typeof(int), typeof(PageCanvasBase),
                new PropertyMetadata());
            FullyVisiblePageCountProperty = FullyVisiblePageCountPropertyKey.DependencyProperty;

            // Read by MeasureFixedPageLayout and by ShouldUseDoublePageLayout. FitWidthAndHeight
            // and Fill are turned into FitWidth or FitHeight there, depending on the aspect
            // ratios.
            SizeConstraintProperty = DependencyProperty.Register(
                "SizeConstraint", typeof(SizeConstraint), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    SizeConstraint.FitWidthAndHeight, /* default value */
                    FrameworkPropertyMetadataOptions.AffectsMeasure));

            // MeasureOverride sizes the layout from ViewportWidth and ViewportHeight, not from the
            // availableSize it is given, so the owner must keep these two properties set.
            ViewportWidthProperty = DependencyProperty.Register(
                "ViewportWidth", typeof(double), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    0.0, /* default value */
                    FrameworkPropertyMetadataOptions.AffectsMeasure));

            ViewportHeightProperty = DependencyProperty.Register(
                "ViewportHeight", typeof(double), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    0.0, /* default value */
                    FrameworkPropertyMetadataOptions.AffectsMeasure));

            // Read-only to bindings. The DocumentOpened handler sets it to Auto for documents
            // whose pagination changes and to Disabled for the others.
            ScrollBarVisibilityPropertyKey = DependencyProperty.RegisterReadOnly(
                "ScrollBarVisibility", typeof(ScrollBarVisibility), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    ScrollBarVisibility.Auto));
            ScrollBarVisibilityProperty= ScrollBarVisibilityPropertyKey.DependencyProperty;

            // Has no metadata or callback. ShiftRectsToViewport animates it, and
            // ShiftZoomRectsToViewport adds it to the zoom translation it computes.
            ScrollOffsetProperty = DependencyProperty.Register(
                "ScrollOffset", typeof(Point), typeof(PageCanvasBase));

            // The callback copies a new non-null value into the part cache, if one exists when the
            // value changes.
            RenderingSettingsProperty = DependencyProperty.Register(
                "RenderingSettings", typeof(FlowRenderingSettings), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    FlowRenderingSettings.DefaultSettings, /* default value */
                    RenderingSettingsPropertyChanged));

            // AffectsRender redraws when the transition is swapped. PageMargin reads
            // Transition.Margin, so measure, zoom and render code all expect a transition to be
            // set.
            TransitionProperty = DependencyProperty.Register(
                "Transition", typeof(ITransition), typeof(PageCanvasBase),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    TransitionPropertyChanged));

            // Built once for the whole type, with one entry for each possible 8-bit channel value.
            // CreateHighlightBitmap looks up every colour byte here instead of calling Math.Pow
            // per pixel. Traced at the ends, 0 maps to 255 and 255 maps to 0.
            _inversionTable = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                // Scales the byte index into the unit range 0..1 that the formula expects.
                double value = i / 255.0;
                double invValue = Math.Pow(1.0 - Math.Pow(value, 2.2), 1.0 / 2.2);
                // Rounds back to the nearest byte. The cast cannot overflow because the formula's
                // result stays within 0..1.
                _inversionTable[i] = (byte)Math.Round(invValue * 255.0);
            }
        }
        #endregion

        #region Constructors

        protected PageCanvasBase()
        {
            // Resolved once per instance. The same aggregator is used for subscribing and
            // publishing for the element's whole lifetime.
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            // Opening and closing follow the visual tree: a document opens only after Loaded and
            // is closed again on Unloaded.
            Loaded += PageCanvasBase_Loaded;
            Unloaded += PageCanvasBase_Unloaded;
            // Invalid and empty starting values mean DrawPageInRect draws no reading highlight or
            // read-logic frame until a message or zoom call supplies them.
            PageReadingInProgress = PageReference.Invalid;
            HighlightRect = Rect.Empty;
            ReadLogicRect = Rect.Empty;
            // Child order matters: ScrollZoomViewPort fetches the scale as Children[0] and the
            // translate as Children[1]. With scale first, a content point p ends up at zoom * p +
            // translation, which the zoom math below relies on.
            var t = new TransformGroup();
            t.Children.Add(new ScaleTransform(1.0, 1.0));
            t.Children.Add(new TranslateTransform(0.0, 0.0));
            RenderTransform = t;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Convert a page number to an integer, taking into account the
        /// double-page layout (double-page layout always aligns to recto pages).
        /// </summary>
        public int SnapToNearestPage(double pageNumber)
        {
            // Double-page results are always even, because recto pages have even numbers.
            // Math.Round rounds midpoints to even. Examples: 2 -> 2.5/2 = 1.25 -> 1 -> 2, 3 ->
            // 3.5/2 = 1.75 -> 2 -> 4, and 2.5 -> 3/2 = 1.5 -> 2 -> 4.
            if (this.ActualPageLayout == PageLayout.DoublePage)
            {
                return 2 * (int)Math.Round((pageNumber + 0.5) / 2.0);
            }
            else
            {
                // With any other layout this is a plain rounding, and midpoints go to the even
                // neighbour: 2.5 -> 2, 3.5 -> 4.
                return (int)Math.Round(pageNumber);
            }
        }

        public void HandleEvent(ChangeViewFormatMessage publishedEvent)
        {
            // With no document there is nothing to reformat, so the message is ignored.
            if (DocumentSource == null)
            {
                return;
            }

            // Measure and render return early while the state is Opening. The DocumentOpened
            // handler sets it back to Ready once the cache reports the reopened document.
            this._state = State.Opening;

            //In all likelihood, the doc was already open, so just do a viewtype change.
            if (this.PartCache != null)
            {
                // Reuses the existing cache, whose event handlers stay attached. Only the view
                // type passed to Open changes.
                this.PartCache.Open(this.DocumentSource.DocumentAccess, publishedEvent.ToViewType);
                this.InvalidateVisual();
            }
        }

        public void HandleEvent(AudioHighlightMessage publishedEvent)
        {
            // The work is queued on the element's dispatcher, so dependency property writes and
            // invalidation run on the UI thread wherever the message was published.
            this.Dispatcher.BeginInvoke(new Action(delegate()
            {
                if (PartCache != null)
                {
                    if (publishedEvent.TextPosition.IsValid)
                    {
                        // Writing CurrentPosition also flags the cache priorities for refresh
                        // around the spoken text.
                        this.CurrentPosition = publishedEvent.TextPosition;

                        //set up the highlight
                        this.PageReadingInProgress = PartCache.DocumentStructure.GetPageReference(publishedEvent.TextPosition);

                        //get it correctly scaled
                        ShiftRectsToViewport(this.PageReadingInProgress, publishedEvent.BlockRectangle, publishedEvent.WordRectangle);
                    }

                    // This runs whether or not the position was valid. When it is invalid, the
                    // word rectangle still replaces the highlight but the reading page stays the
                    // same.
                    HighlightRect = publishedEvent.WordRectangle;
                    InvalidateVisual();
                }
            }));
        }

        /// <summary>
        /// Returns the blocks that a page's text range covers, or an empty list when there is no
        /// cache, no page info or the range is invalid.
        /// </summary>
        public List<BlockInfo> GetPageBlocks(int pageNumber)
        {
            var pageBlocks = new List<BlockInfo>();
            //Get current page
            if (PartCache != null)
            {
                var pageRef = GetPageReference(pageNumber);
                var pageInfo = PartCache.DocumentStructure.GetPageInfo(pageRef);

                //we now have the textranges etc for each page, figure out the bounding rect for that text range
                if(pageInfo != null)
                if (pageInfo.TextRange.IsValid)
                {
                    // Block indexes are looked up in the start position's part only. The loop runs
                    // inclusively from the start block index to the end block index.
                    var partInfo = PartCache.DocumentStructure.GetPartInfo(pageInfo.TextRange.Start.PartIndex);
                    if (partInfo != null)
                        for (var blockIdx = pageInfo.TextRange.Start.BlockIndex;
                             blockIdx <= pageInfo.TextRange.End.BlockIndex;
                             blockIdx++)
                            pageBlocks.Add(partInfo.Blocks[blockIdx]);
                }
            }
            return pageBlocks;
        }

        public void ZoomCanvas(double zoomLevel, Action actionAtEnd)
        {
            // Measures the content extent at the current page scale: margins plus one or two
            // scaled page widths, and margins plus one scaled page height.
            int numPhysicalPages = (this.ActualPageLayout == PageLayout.DoublePage) ? 2 : 1;
            var extWidth = PageMargin.Left + PageMargin.Right + numPhysicalPages * _pageScale * PageSize.Width;
            var extHeight = PageMargin.Top + PageMargin.Bottom + _pageScale * PageSize.Height;


            // Maps the extent's centre back through the current transform into unzoomed content
            // coordinates, giving the point now shown at the centre.
            var screenCenter = this.RenderTransform.Inverse.Transform(new System.Windows.Point(extWidth / 2, extHeight / 2));
            double animTime = 0.05;

            // Zoom is never allowed below 1, so the content cannot shrink smaller than its
            // laid-out size.
            if (zoomLevel < 1.0)
                zoomLevel = 1;

            //Calculate the translation to bring current view center into the screen center
            var newtransX = -(zoomLevel * screenCenter.X) + extWidth / 2;
            var newtransY = -(zoomLevel * screenCenter.Y) + extHeight / 2;

            // Pulls the translation back wherever the scaled content would leave a gap inside the
            // view.
            AdjustTranslateToFit(zoomLevel, ref newtransX, ref newtransY);
            ScrollZoomViewPort(zoomLevel, newtransX, newtransY, actionAtEnd, animTime);

        }

        public void PanCanvas(double transX, double transY, Action actionAtEnd)
        {
            // A much shorter duration than zoom, so each pan step keeps up with its input.
            double animTime = 0.005;

            // RenderTransform.Value is the composed matrix, so this reads the translation as
            // currently rendered, including any animation in progress.
            var currtransX = RenderTransform.Value.OffsetX;
            var currTransY = RenderTransform.Value.OffsetY;

            double newtransX = currtransX + transX;
            double newtransY = currTransY + transY;

            // Panning keeps the zoom level stored by the last ScrollZoomViewPort call and only
            // moves the translation, clamped to the content.
            AdjustTranslateToFit(_zoomLevel, ref newtransX, ref newtransY);
            ScrollZoomViewPort(_zoomLevel, newtransX, newtransY, actionAtEnd, animTime);
        }

        public void ResetScrollZoomViewPort(Action actionAtEnd, double animTime)
        {
            // Only the zoom level is tested. At zoom 1 any translation is left in place and the
            // callback runs at once, so the callback is invoked exactly once on both paths.
            if (_zoomLevel != 1.0)
            {
                ScrollZoomViewPort(1.0, 0.0, 0.0, actionAtEnd, animTime); //reset
            }
            else if (actionAtEnd != null)
                actionAtEnd();
        }


        public void ShiftZoomRectsToViewport(int pageIndex, Rect rect, double zoom,
            out double xTranslate, out double yTranslate, double animTime)
        {
            // Zooms so that a rectangle on a page, given in page units, is centred in the
            // viewport. It also records that rectangle as the read-logic frame for that page.
            var currentPageSize = PageSize;
            double diffWidth = 0;

            // For a full spread, the page width is stretched to fill the element. Example:
            // ActualWidth 1200, page width 500 and scale 1.2 give a fill ratio of 1200/600 = 2, a
            // width of 1000 and a diffWidth of 500.
            if (this.ActualPageLayout == PageLayout.FullSpreadPage)
            {
                double fillRatio = ActualWidth / (PageSize.Width * _pageScale);
                currentPageSize.Width *= fillRatio;
                diffWidth = currentPageSize.Width - PageSize.Width;
            }

            int numPhysicalPages = (this.ActualPageLayout == PageLayout.DoublePage) ? 2 : 1;
            var extWidth = PageMargin.Left + PageMargin.Right + numPhysicalPages * _pageScale * currentPageSize.Width;
            var extHeight = PageMargin.Top + PageMargin.Bottom + _pageScale * currentPageSize.Height;
            var extRect = new System.Windows.Rect(PageMargin.Left, PageMargin.Top, extWidth, extHeight);

            double leftOffset = PageMargin.Left;
            double topOffset = PageMargin.Top;
            double xOff = leftOffset;

            // In double-page layout the even-numbered (recto) page sits to the right of its
            // partner, so its rectangle moves right by one scaled page width.
            if (this.ActualPageLayout == PageLayout.DoublePage && (pageIndex & 1) == 0)
            {
                leftOffset += _pageScale * currentPageSize.Width;
            }

            // The copy saved for the frame is shifted by the margins but not scaled.
            // DrawPageInRect scales it by _pageScale and adds the page's drawing origin later.
            var readLogicRect = rect;
            readLogicRect.Offset(xOff, topOffset);

            //adjust for left and right page in spread view
            double diffPixel = 0.0;
            // GetRectoPageNumber returns even indexes unchanged, so only even pages get the extra
            // shift. Outside full-spread layout diffWidth is 0 and this shift is zero.
            if (pageIndex == GetRectoPageNumber(pageIndex))
            {
                diffPixel = diffWidth * _pageScale;
            }

            // Turns page units into laid-out pixels, then moves the rectangle to the page's place
            // within the content.
            rect.Scale(_pageScale, _pageScale);
            rect.Offset(leftOffset + diffPixel, topOffset);

            // The centring target is the middle of whichever is smaller, the content or the
            // viewport, so content smaller than the view is centred on itself.
            var midWidth = ((ViewportWidth > extRect.Width) ? extRect.Width / 2 : ViewportWidth / 2);
            var midHeight = ((ViewportHeight > extRect.Height) ? extRect.Height / 2 : ViewportHeight / 2);

            //Calculate the translation to bring current view center into the screen center
            xTranslate = -zoom * (rect.Left + rect.Right) / 2 + midWidth;
            yTranslate = -zoom * (rect.Top + rect.Bottom) / 2 + midHeight;

            AdjustTranslateToFit(zoom, ref xTranslate, ref yTranslate);

            // The scroll offset is added after clamping, so AdjustTranslateToFit works without it.
            xTranslate += ScrollOffset.X;
            yTranslate += ScrollOffset.Y;

            ReadLogicPageReference = GetPageReference(pageIndex);
            ReadLogicRect = readLogicRect;

            // Redraws so the new read-logic frame appears. The zoom animation below has no
            // completion callback.
            InvalidateVisual();

            ScrollZoomViewPort(zoom, xTranslate, yTranslate, null, animTime);
        }

        public void ClearReadLogicRect()
        {
            // Invalidates only when there was a frame to remove, which avoids needless redraws.
            if (ReadLogicRect != Rect.Empty)
            {
                ReadLogicRect = Rect.Empty;
                InvalidateVisual();
            }
        }
        #endregion

        #region Public events

        /// <summary>
        /// Raised on the dispatcher after the cache updates its document structure, with
        /// UseAnimatedPageTransition turned off for the duration of the call.
        /// </summary>
        public event EventHandler<PartPaginatedEventArgs> PartPaginated;

        /// <summary>
        /// Raised when the AnimatedPageNumber animation completes, or straight away when a page
        /// change is applied without animation.
        /// </summary>
        public event EventHandler PageChangeCompleted;

        #endregion

        #region Public properties

        public IDocumentSource DocumentSource
        {
            get { return (IDocumentSource)GetValue(DocumentSourceProperty); }
            set { SetValue(DocumentSourceProperty, value); }
        }

        public TextPosition CurrentPosition
        {
            get { return (TextPosition)GetValue(CurrentPositionProperty); }
            set { SetValue(CurrentPositionProperty, value); }
        }

        public double PageNumber
        {
            get { return (double)GetValue(PageNumberProperty); }
            set { SetValue(PageNumberProperty, value); }
        }

        public double AnimatedPageNumber
        {
            get { return (double)GetValue(AnimatedPageNumberProperty); }
            set { SetValue(AnimatedPageNumberProperty, value); }
        }

        public bool AllowFractionalPage
        {
            get { return (bool)GetValue(AllowFractionalPageProperty); }
            set { SetValue(AllowFractionalPageProperty, value); }
        }

        public PageLayout PageLayout
        {
            get { return (PageLayout)GetValue(PageLayoutProperty); }
            set { SetValue(PageLayoutProperty, value); }
        }

        public PageLayout ActualPageLayout
        {
            get { return (PageLayout)GetValue(ActualPageLayoutProperty); }
            private set { SetValue(ActualPageLayoutPropertyKey, value); }
        }

        public int FullyVisiblePageCount
        {
            get { return (int)GetValue(FullyVisiblePageCountProperty); }
            private set { SetValue(FullyVisiblePageCountPropertyKey, value); }
        }

        public SizeConstraint SizeConstraint
        {
            get { return (SizeConstraint)GetValue(SizeConstraintProperty); }
            set { SetValue(SizeConstraintProperty, value); }
        }

        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }

        public double ViewportHeight
        {
            get { return (double)GetValue(ViewportHeightProperty); }
            set { SetValue(ViewportHeightProperty, value); }
        }

        public ScrollBarVisibility ScrollBarVisibility
        {
            get { return (ScrollBarVisibility)GetValue(ScrollBarVisibilityProperty); }
            set { SetValue(ScrollBarVisibilityPropertyKey, value); }
        }

        public Point ScrollOffset
        {
            get { return (Point)GetValue(ScrollOffsetProperty); }
            set { SetValue(ScrollOffsetProperty, value); }
        }

        public FlowRenderingSettings RenderingSettings
        {
            get { return (FlowRenderingSettings)GetValue(RenderingSettingsProperty); }
            set { SetValue(RenderingSettingsProperty, value); }
        }

        public ITransition Transition
        {
            get { return (ITransition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        /// <summary>
        /// Non-null only between OpenDocumentIfReady and CloseDocument. Most members here check it
        /// and fall back to empty results when it is null.
        /// </summary>
        [SuppressMessage(
            "Microsoft.Performance",
            "CA1811:AvoidUncalledPrivateCode",
            Justification = "Used in XAML binding.")]
        protected PartCache PartCache { get; private set; }

        /// <summary>
        /// An auto-property that nothing in this class reads or writes.
        /// </summary>
        public bool IsPanningInZoom { get; set; }

        public int PageCount
        {
            get
            {
                // Without an open document the count is 0, so callers can loop over pages without
                // a null check.
                if (PartCache == null)
                {
                    return 0;
                }
                else
                {
                    return PartCache.PageCount;
                }
            }
        }

        /// <summary>
        /// With no cache this is 0x0, which makes MeasureFixedPageLayout fall back to a scale of 1.
        /// </summary>
        public Size PageSize
        {
            get
            {
                if (PartCache == null)
                {
                    return new Size(0, 0);
                }
                else if (PartCache.PageSize == null)
                {
                    // Once calculated, the 'layout size' preferred for page pagination is
                    // normally cached. Thus, PageSize is only ever null in the event that no
                    // pages have yet been loaded, which might happen when the control is first
                    // loaded and hasn't yet been sized, or during tests.
                    return PartCache.PreferredPageSize;
                }
                else
                {
                    return (Size)PartCache.PageSize;
                }
            }
        }

        /// <summary>
        /// Margins come from the current transition, so swapping transitions changes every extent
        /// computed from them.
        /// </summary>
        public Thickness PageMargin
        {
            get { return Transition.Margin; }
        }

        /// <summary>
        /// The page-to-pixel factor that the measure helpers set: 1 for flow documents, and the
        /// fitted factor for fixed ones.
        /// </summary>
        public double PageScale
        {
            get { return _pageScale; }
        }

        /// <summary>
        /// The device and ancestor scale from UpdateOutputScale, 1 when no presentation source or
        /// visual parent is found.
        /// </summary>
        protected double LayoutScale
        {
            get { return _layoutScale; }
        }

        /// <summary>
        /// Set by the audio highlight handler. DrawPageInRect compares each page against it to
        /// decide where to draw the inverted highlight.
        /// </summary>
        public PageReference PageReadingInProgress { get; private set; }
        public Rect HighlightRect { get; private set; }
        /// <summary>
        /// Kept in page units shifted by the margins. Rect.Empty means no frame is drawn.
        /// </summary>
        protected Rect ReadLogicRect { get; private set; }
        protected PageReference ReadLogicPageReference { get; private set; }

        /// <summary>
        /// The page size multiplied by the current page scale, in layout pixels, for a single page.
        /// </summary>
        public Size ScaledPageSize
        {
            get
            {
                return new Size(_pageScale * this.PageSize.Width, _pageScale * this.PageSize.Height);
            }
        }

        /// <summary>
        /// False until the DocumentOpened handler runs, and briefly false again while PartPaginated
        /// is raised. While it is false, PageNumberChanged jumps instead of animating.
        /// </summary>
        public bool UseAnimatedPageTransition { get; set; }

        #endregion

        #region Public overrides

        public bool DrawPageInRect(
            DrawingContext drawingContext,
            PageReference pageReference,
            Rect rect)
        {
            // Draws one page into rect in this order: the bitmap, the subclass's selection
            // regions, the read-logic frame, then the inverted reading highlight. Returns whether
            // a full or thumbnail bitmap was available.
            bool bitmapRendered = false;

            // Draw the bitmap for this page.
            BitmapSource bitmapSource = GetPageBitmap(pageReference);
            if (bitmapSource != null)
            {
                drawingContext.DrawImage(bitmapSource, rect);
                bitmapRendered = true;
            }
            // Selection regions are drawn even when no bitmap exists yet.
            RenderSelectionRegions(drawingContext, pageReference, rect);

            if (!this.ReadLogicRect.IsEmpty)
            {
                // The frame belongs to a single page reference, so other pages in a spread do not
                // show it.
                if (this.ReadLogicPageReference == pageReference)
                {
                    this.RenderReadLogicRect(
                        drawingContext,
                        TransformRect(this.ReadLogicRect, rect.TopLeft, _pageScale));
                }
            }
            // If this page is currently being read, draw the highlight.
            if (pageReference == PageReadingInProgress)
            {
                // The highlight copies pixels out of the page bitmap, so it needs a bitmap to be
                // present.
                if (HighlightRect != Rect.Empty && bitmapSource != null)
                {
                    // HighlightRect is in page units. For example, (10,20,30,5) at scale 2 with
                    // origin (100,50) becomes (120,90,60,10).
                    Rect highlightRect = TransformRect(HighlightRect, rect.TopLeft, _pageScale);
                    // some non-empty rects can have 0 height or 0 width
                    if ((HighlightRect.Height != 0.0)
                        && (HighlightRect.Width != 0.0)
                        && rect.Contains(highlightRect))
                    {
                        BitmapSource highlightBitmap = CreateHighlightBitmap(
                            bitmapSource, rect, highlightRect);
                        drawingContext.DrawImage(highlightBitmap, highlightRect);
                    }
                }
            }

            return bitmapRendered;
        }

        // Create a highlight bitmap.
        private static BitmapSource CreateHighlightBitmap(
            BitmapSource bitmapSource,
            Rect sourceRect,
            Rect highlightRect)
        {
            // Convert the highlight rectangle to pixel coordinates
            int x = (int)Math.Round(
                (highlightRect.Left - sourceRect.Left) *
                bitmapSource.PixelWidth / sourceRect.Width);
            // Maps positions in device-independent units to source pixels by the ratio of pixel
            // width to drawn width. For example, a 400-unit-wide rectangle showing an 800-pixel
            // bitmap turns an offset of 50 into pixel 100.
            int y = (int)Math.Round(
                (highlightRect.Top - sourceRect.Top) *
                bitmapSource.PixelHeight / sourceRect.Height);
            int maxX = (int)Math.Round(
                (highlightRect.Right - sourceRect.Left) *
                bitmapSource.PixelWidth / sourceRect.Width);
            int maxY = (int)Math.Round(
                (highlightRect.Bottom - sourceRect.Top) *
                bitmapSource.PixelHeight / sourceRect.Height);
            // Width and height come from the rounded edges rather than from rounding the size on
            // its own.
            int width = maxX - x;
            int height = maxY - y;

            // Copy the pixels from the page bitmap.
            var intRect = new Int32Rect(x, y, width, height);
            // The buffer and stride assume four bytes per pixel, matching the Bgra32 format of the
            // bitmap built from this buffer.
            var pixelBuffer = new byte[4 * width * height];
            bitmapSource.CopyPixels(intRect, pixelBuffer, 4 * width, 0);

            // Invert the pixels.
            int pixelIndex = 0;
            // For each pixel the first three bytes (blue, green and red in Bgra32) go through the
            // inversion table, and the fourth byte, alpha, is skipped unchanged.
            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    pixelBuffer[pixelIndex] = _inversionTable[pixelBuffer[pixelIndex]];
                    pixelIndex++;
                    pixelBuffer[pixelIndex] = _inversionTable[pixelBuffer[pixelIndex]];
                    pixelIndex++;
                    pixelBuffer[pixelIndex] = _inversionTable[pixelBuffer[pixelIndex]];
                    pixelIndex++;

                    // Ignore the alpha channel.
                    pixelIndex++;
                }
            }

            // Create a new BitmapSource with the inverted pixels.
            var newBitmapSource = BitmapSource.Create(
                width, height,
                96, 96,
                PixelFormats.Bgra32,
                null,
                pixelBuffer,
                4 * width);
            // Freezing makes the bitmap immutable, which lets WPF share it without change
            // tracking.
            newBitmapSource.Freeze();

            return newBitmapSource;
        }

        /// <summary>
        /// Prefers the full-resolution page bitmap and falls back to the thumbnail. Returns null
        /// when there is no cache or neither image exists yet.
        /// </summary>
        public BitmapSource GetPageBitmap(PageReference pageReference)
        {
            BitmapSource result = null;
            if (PartCache != null)
            {
                result = PartCache.GetPageBitmap(pageReference);
                if ((result == null))
                {
                    result = PartCache.GetThumbnailBitmap(pageReference);
                }
            }
            return result;
        }

        protected static double SmoothStep(double x, double a, double b)
        {
            // Normalises x into 0..1 between a and b, then applies 3t^2 - 2t^3. For example, a=0,
            // b=2, x=0.5 gives t=0.25 and 0.0625 * 2.5 = 0.15625.
            x = Math.Max(0.0, Math.Min((x - a) / (b - a), 1.0));
            return x * x * (3.0 - 2.0 * x);
        }
        #endregion

        #region Public abstract methods

        /// <summary>
        /// Returns PageReference.Invalid while no document is open, so callers must check IsValid.
        /// </summary>
        public PageReference GetPageReference(int pageNumber)
        {
            if (PartCache == null)
            {
                return PageReference.Invalid;
            }
            else
            {
                return PartCache.DocumentStructure.GetPageReference(pageNumber);
            }
        }

        /// <summary>
        /// Returns -1 when there is no cache or when the structure has no index for the reference.
        /// </summary>
        public int GetPageNumber(PageReference pageReference)
        {
            int? pageIndex = PartCache != null 
                ? PartCache.DocumentStructure.GetPageIndex(pageReference)
                : null;
            return (pageIndex != null) ? (int)pageIndex : -1;
        }

        /// <summary>
        /// Called for every drawn page after the bitmap and before the read-logic and highlight
        /// overlays, even when no bitmap was drawn.
        /// </summary>
        protected abstract void RenderSelectionRegions(
            DrawingContext drawingContext,
            PageReference pageReference,
            Rect rect);

        #endregion

        #region Protected methods

        /// <summary>
        /// Called from the CurrentPosition change callback after the priority refresh has been
        /// flagged.
        /// </summary>
        protected virtual void OnCurrentPositionChanged()
        {
            //do nothing by default.
        }

        /// <summary>
        /// Returns 0x0 until the document is open and Ready. The availableSize argument is ignored
        /// in favour of the viewport properties minus the margins.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            //Abort if we're not ready, or not set up correctly.
            if (this._state != State.Ready || this.PartCache == null)
            {
                return new Size(0, 0);
            }

            //Set the preferred view area
            var viewportSize = new Size(
                Math.Max(0, ViewportWidth - PageMargin.Left - PageMargin.Right - 1), // -1 to avoid vertical scrollbar
                Math.Max(0, ViewportHeight - PageMargin.Top - PageMargin.Bottom - 1));

            //Determine whether we should use single or double page layout
            if (PageLayout == PageLayout.Automatic)
            {
                ActualPageLayout = (ShouldUseDoublePageLayout(viewportSize) ? PageLayout.DoublePage : PageLayout.Flow);
            }
            else
            {
                ActualPageLayout = PageLayout;
            }

            //Do the document layout
            System.Windows.Size renderSize;
            // Documents whose pagination changes are laid out to fit the viewport, and the cache
            // paginates to that size. Fixed documents keep their page size and are scaled instead.
            if (this.PartCache.DocumentStructure.DoesPaginationChange)
            {
                renderSize = this.MeasureFlowPageLayout(viewportSize);
            }
            else
            {
                renderSize = this.MeasureFixedPageLayout(viewportSize);
            }

            //Set output scale for rendering
            this.UpdateOutputScale();

            //Set rendering priorities
            if (CurrentPosition.IsValid)
            {
                UpdatePageCachePriorities(CurrentPosition);
            }
            else
            {
                UpdatePageCachePriorities(PageNumber);
            }

            return renderSize;
        }

        /// <summary>
        /// <see cref="FrameworkElement.OnRender"/> method.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Only gets propagated to MarshalledException")]
        protected override void OnRender(DrawingContext drawingContext)
        {
            //Abort if we're not ready, or not set up correctly.
            if (this._state != State.Ready || this.PartCache == null)
            {
                return;
            }

            // Applies a priority refresh deferred from a position, page or pagination change, at
            // most once per render.
            if (_prioritiesNeedUpdating)
            {
                if (CurrentPosition.IsValid)
                {
                    UpdatePageCachePriorities(CurrentPosition);
                }
                else
                {
                    UpdatePageCachePriorities(PageNumber);
                }
                _prioritiesNeedUpdating = false;
            }

            // Zero out the origin of the background rectangle to avoid messing up
            // the rendering. If we aren't in a ScrollViewer/zoom configuration then
            // we need a 0,0 origin, but 0,0 is wrong if we're within a ScrollViewer
            // that has been scrolled.
            //
            // Note that this prevents us from setting a background color or image.
            // We'd need another background element.
            Point topLeft = new Point(0, 0);
            // Converts the parent's origin into this element's coordinates, which accounts for
            // scrolling by a parent ScrollViewer.
            UIElement parent = Parent as UIElement;
            if (parent != null)
            {
                topLeft = parent.TranslatePoint(topLeft, this);
            }

            var renderRect = new Rect(
                topLeft.X, topLeft.Y,
                ViewportWidth, ViewportHeight);
            // A transparent brush, unlike a null one, is hit-testable, so the whole viewport
            // receives mouse input.
            drawingContext.DrawRectangle(Brushes.Transparent, null, renderRect);

            // The transition draws the pages. Its boolean result gates the one-time
            // initial-rendering message below.
            bool pageChangeCompleted = Transition.Render(drawingContext, this.AnimatedPageNumber, ActualPageLayout);

            // Published at most once per opened document: OpenDocumentIfReady sets the flag and
            // this clears it, and only after at least one page exists.
            if (this._isAwaitingFirstFullRender
                && pageChangeCompleted
                && this.PageCount > 0)
            {
                this._eventAggregator.Publish(new InitialRenderingCompletedMessage());
                this._isAwaitingFirstFullRender = false;
            }
        }

        /// <summary>
        /// Empty means no document (set on close or unload), Opening lasts until the cache reports
        /// the document, and Ready enables measure and render.
        /// </summary>
        private enum State
        {
            Empty,
            Opening,
            Ready
        }
        #endregion

        #region Private and protected fields

        /// <summary>
        /// Resolved in the constructor and used for both subscriptions and publishing.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Shared by every instance. Filled by the static constructor and read by
        /// CreateHighlightBitmap.
        /// </summary>
        private static byte[] _inversionTable;
        /// <summary>
        /// Set by Loaded and cleared by Unloaded. OpenDocumentIfReady needs it to be true.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Set only by the measure helpers. It feeds the zoom geometry, the highlight transforms
        /// and the output scale.
        /// </summary>
        private double _pageScale;
        /// <summary>
        /// Starts at 1 and is recomputed by UpdateOutputScale.
        /// </summary>
        private double _layoutScale = 1.0;
        /// <summary>
        /// The latest page-number animation, kept so its Completed handler can be detached when a
        /// newer change starts.
        /// </summary>
        private AnimationTimeline _currentAnimation;
        /// <summary>
        /// The default value is Empty.
        /// </summary>
        private State _state;
        /// <summary>
        /// Set by position, page and pagination changes, and consumed by OnRender.
        /// </summary>
        private bool _prioritiesNeedUpdating;
        /// <summary>
        /// Non-null while a pagination update is queued. Further PartPaginated events are dropped
        /// until it clears.
        /// </summary>
        private DispatcherOperation _dispatcherOperation;
        /// <summary>
        /// The target zoom of the last ScrollZoomViewPort call, starting at 1.
        /// </summary>
        private double _zoomLevel = 1.0;
        /// <summary>
        /// Set on each open and cleared after the first completed render with pages.
        /// </summary>
        private bool _isAwaitingFirstFullRender;

        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty DocumentSourceProperty;
        public static readonly DependencyProperty CurrentPositionProperty;
        public static readonly DependencyProperty PageNumberProperty;
        public static readonly DependencyProperty AnimatedPageNumberProperty;
        public static readonly DependencyProperty AllowFractionalPageProperty;
        public static readonly DependencyProperty PageLayoutProperty;
        private static readonly DependencyPropertyKey ActualPageLayoutPropertyKey;
        public static readonly DependencyProperty ActualPageLayoutProperty;
        private static readonly DependencyPropertyKey FullyVisiblePageCountPropertyKey;
        public static readonly DependencyProperty FullyVisiblePageCountProperty;
        public static readonly DependencyProperty SizeConstraintProperty;
        public static readonly DependencyProperty ViewportWidthProperty;
        public static readonly DependencyProperty ViewportHeightProperty;
        private static readonly DependencyPropertyKey ScrollBarVisibilityPropertyKey;
        public static readonly DependencyProperty ScrollBarVisibilityProperty;
        public static readonly DependencyProperty ScrollOffsetProperty;
        public static readonly DependencyProperty RenderingSettingsProperty;
        public static readonly DependencyProperty TransitionProperty;

        /// <summary>
        /// Static callbacks like this one cast the sender and forward to instance methods.
        /// </summary>
        private static void OnDocumentSourcePropertyChanged(
            DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            var p = (PageCanvasBase)obj;
            p.OnDocumentSourcePropertyChanged((IDocumentSource)args.OldValue, (IDocumentSource)args.NewValue);
        }

        protected virtual void OnDocumentSourcePropertyChanged(IDocumentSource oldDoc, IDocumentSource newDoc)
        {
            // Moves the Disposing handler from the old source to the new one, so only the current
            // source can close the document.
            if (oldDoc != null)
            {
                oldDoc.Disposing -= DocumentSource_Disposing;
            }

            if (newDoc != null)
            {
                newDoc.Disposing += DocumentSource_Disposing;
            }

            // Runs whether the new value is null or not. With a null source it does nothing and
            // the previously opened cache stays open.
            OpenDocumentIfReady();
        }

        private static void CurrentPositionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var p = ((PageCanvasBase)obj);
            // Flagging comes before the virtual hook, so an override sees the flag already set.
            p._prioritiesNeedUpdating = true;
            p.OnCurrentPositionChanged();
        }

        private static void PageNumberPropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((PageCanvasBase)obj).PageNumberChanged((double)e.NewValue);
        }

        private static void AllowFractionalPagePropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((PageCanvasBase)obj).AllowFractionalPageChanged((bool)e.NewValue);
        }

        private static void PageLayoutPropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((PageCanvasBase)obj).PageLayoutChanged((PageLayout)e.OldValue, (PageLayout)e.NewValue);
        }

        /// <summary>
        /// Re-applying the same PageNumber re-snaps it, for example moving from an odd page to its
        /// even recto when double-page layout begins.
        /// </summary>
        private static void ActualPageLayoutPropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var p = (PageCanvasBase)obj;
            p.PageNumberChanged(p.PageNumber);
        }

        private static void RenderingSettingsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // A null new value is ignored, so the cache keeps its previous settings.
            if (obj == null || e.NewValue == null)
            {
                return;
            }

            var p = ((PageCanvasBase)obj);
            if (p.PartCache != null)
            {
                p.PartCache.FlowRenderingSettings = (FlowRenderingSettings)e.NewValue;
            }
        }

        private static void TransitionPropertyChanged(
            DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((PageCanvasBase)obj).TransitionChanged((ITransition)e.OldValue, (ITransition)e.NewValue);
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Either order works: whichever of Loaded and DocumentSource arrives last triggers the
        /// open.
        /// </summary>
        private void PageCanvasBase_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
            OpenDocumentIfReady();
        }

        private void PageCanvasBase_Unloaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = false;
            // Unloading resets the state even when no cache exists, so CloseDocument's own reset
            // may not run.
            _state = State.Empty;
            CloseDocument();
        }

        private void OpenDocumentIfReady()
        {
            // Closing first means reopening never leaves an older cache attached or subscribed
            // twice.
            if (this.DocumentSource != null && this._isLoaded)
            {
                this.CloseDocument();
                this._state = State.Opening;
                this._isAwaitingFirstFullRender = true;

                // A new cache for each open, disposed in CloseDocument.
                this.PartCache = new TwoLevelPartCache();

                this.PartCache.DocumentOpened += PartCache_DocumentOpened;
                this.PartCache.PageRendered += PartCache_PageRendered;
                this.PartCache.PartPaginated += PartCache_PartPaginated;
                // Completion is reported through the DocumentOpened event, which the handler below
                // turns into the Ready state.
                this.PartCache.Open(this.DocumentSource.DocumentAccess, this.DocumentSource.DocumentSettings.CurrentPageViewType);

                // Paired with the Unsubscribe calls in CloseDocument, so message handling matches
                // the cache's lifetime.
                this._eventAggregator.Subscribe<AudioHighlightMessage>(this);
                this._eventAggregator.Subscribe<ChangeViewFormatMessage>(this);
            }
        }

        private void CloseDocument()
        {
            // Does nothing without a cache. Handlers are detached before Dispose so no callback
            // reaches this element afterwards.
            if (this.PartCache != null)
            {
                this.PartCache.DocumentOpened -= PartCache_DocumentOpened;
                this.PartCache.PageRendered -= PartCache_PageRendered;
                this.PartCache.PartPaginated -= PartCache_PartPaginated;
                this.PartCache.Dispose();
                this.PartCache = null;

                this._eventAggregator.Unsubscribe<AudioHighlightMessage>(this);
                this._eventAggregator.Unsubscribe<ChangeViewFormatMessage>(this);

                // Clears the shared structure held by the service-located provider, which the
                // DocumentOpened handler set.
                ServiceLocator.Current.GetInstance<DocumentStructureProvider>().DocumentStructure = null;
                this._state = State.Empty;
            }
        }

        private void DocumentSource_Disposing(object sender, EventArgs e)
        {
            // When the source goes away, the cache built on it is torn down.
            CloseDocument();
        }

        private void PartCache_DocumentOpened(object sender, EventArgs e)
        {
            // Queued to the dispatcher. The null check inside covers a document that was closed
            // before the queued work runs.
            this.Dispatcher.BeginInvoke(
                new Action(() =>
                               {
                                   if (this.PartCache != null)
                                   {
                                       this.ScrollBarVisibility = (this.PartCache.DocumentStructure.DoesPaginationChange
                                                                       ? ScrollBarVisibility.Auto
                                                                       : ScrollBarVisibility.Disabled);
                                       // Measuring happens in a later layout pass, after _state
                                       // has been set to Ready below.
                                       this.InvalidateMeasure();

                                       // Asks WPF to requery command CanExecute states now that a
                                       // document is available.
                                       CommandManager.InvalidateRequerySuggested();

                                       this._state = State.Ready;
                                       ServiceLocator.Current.GetInstance<DocumentStructureProvider>().DocumentStructure = this.PartCache.DocumentStructure;
                                       // Publishing this message will trigger cache updates in e.g. the
                                       // Find controller, so it must be done after cache initialization.
                                       this._eventAggregator.Publish(new DocumentStructureReadyMessage(this.PartCache.DocumentStructure));

                                       // Page turns animate only from this point, so setting the
                                       // initial page before opening jumps straight to it.
                                       this.UseAnimatedPageTransition = true;
                                   }
                               }),
                null);

        }

        private void PartCache_PartPaginated(object sender, PartPaginatedEventArgs e)
        {
            // Coalesces pagination bursts into one queued update. Events that arrive while it is
            // pending are dropped, and the queued work uses the first event's arguments.
            if (_dispatcherOperation == null)
            {
                _dispatcherOperation = this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (PartCache != null)
                    {
                        PartCache.UpdateDocumentStructure();

                        // Laying out the document below will restore the ActualPageLayout to its
                        // proper value; we want to keep it up to date now. This doesn't affect the
                        // state of the reading view, as the UseAnimatedPageTransition property keeps
                        // the underlying page animation from running.
                        this.UseAnimatedPageTransition = false;
                        // This will re-layout the document.
                        if (PartPaginated != null)
                        {
                            PartPaginated(this, e);
                        }
                        this.UseAnimatedPageTransition = true;
                        _prioritiesNeedUpdating = true;
                        // This is necessary because we need to re-render even if the page size
                        // has not changed.
                        InvalidateVisual();

                        // Publishing this message will trigger cache updates in e.g. the
                        // Find and GoTo controllers, so it must be done after laying out the document.
                        _eventAggregator.Publish(
                            new PartPaginatedMessage(PartCache.DocumentStructure, e.PartIndex));
                    }

                    // Cleared even when the cache has gone, so the next pagination event can queue
                    // a new update.
                    _dispatcherOperation = null;
                }));
            }
        }

        private void PartCache_PageRendered(object sender, EventArgs e)
        {
            // Cache callbacks only queue a redraw on the dispatcher instead of touching the visual
            // directly.
            this.Dispatcher.BeginInvoke(new Action(this.InvalidateVisual));
        }

        #endregion

        #region Private methods

        private Size MeasureFlowPageLayout(Size viewportSize)
        {
            // The viewport becomes the preferred page size, halved in width for double pages. For
            // example, 1000x700 gives 500x700 pages. A 0x0 viewport is not sent to the cache.
            var preferredPageSize = viewportSize;
            if (preferredPageSize != new Size(0, 0))
            {
                if (this.ActualPageLayout == PageLayout.DoublePage)
                {
                    preferredPageSize.Width /= 2;
                }

                this.PartCache.PreferredPageSize = preferredPageSize;
            }

            // Flow pages are laid out at the viewport size, so they are drawn at scale 1.
            _pageScale = 1;
            this.FullyVisiblePageCount = ((this.ActualPageLayout == PageLayout.DoublePage) ? 2 : 1);

            viewportSize.Width += PageMargin.Left + PageMargin.Right;
            viewportSize.Height += PageMargin.Top + PageMargin.Bottom;
            return viewportSize;
        }

        private Size MeasureFixedPageLayout(Size viewportSize)
        {
            Size renderSize;

            // Scales a fixed-size page, or spread, to the viewport according to SizeConstraint,
            // then adds the margins.
            var pageSize = PageSize;
            if (pageSize != new Size(0, 0) && viewportSize != new Size(0, 0))
            {
                // The spread is two pages wide for double pages and 1.1 page widths for a full
                // spread.
                if (this.ActualPageLayout == PageLayout.DoublePage)
                {
                    pageSize.Width *= 2;
                }
                else if (this.ActualPageLayout == PageLayout.FullSpreadPage)
                {
                    pageSize.Width *= 1.1;
                }

                double pageRatio = pageSize.Width / pageSize.Height;
                double viewportRatio = viewportSize.Width / viewportSize.Height;

                SizeConstraint sizeConstraint = this.SizeConstraint;
                // FitWidthAndHeight fits the tighter axis and Fill the looser one. For example, a
                // double spread of 1200x800 (ratio 1.5) in a 1000x900 viewport (ratio 1.11)
                // becomes FitWidth, with scale 1000/1200 = 0.833 and a render size of 1000x667.
                if (sizeConstraint == SizeConstraint.FitWidthAndHeight)
                {
                    sizeConstraint = (pageRatio > viewportRatio ? SizeConstraint.FitWidth : SizeConstraint.FitHeight);
                }
                else if (sizeConstraint == SizeConstraint.Fill)
                {
                    sizeConstraint = (pageRatio > viewportRatio ? SizeConstraint.FitHeight : SizeConstraint.FitWidth);
                }

                _pageScale = (sizeConstraint == SizeConstraint.FitWidth
                                 ? viewportSize.Width / pageSize.Width
                                 : viewportSize.Height / pageSize.Height);

                renderSize = new Size(_pageScale * pageSize.Width, _pageScale * pageSize.Height);

                double targetWidth;
                if (ActualPageLayout == PageLayout.FullSpreadPage)
                {
                    // Under FitHeight a full spread aims at two scaled page widths. Fill allows
                    // that full width. Otherwise it is capped at the viewport, and two pages count
                    // as fully visible only when the whole width fits.
                    if (sizeConstraint == SizeConstraint.FitHeight)
                    {
                        targetWidth = _pageScale * 2 * this.PageSize.Width;
                        if (this.SizeConstraint == SizeConstraint.Fill)
                        {
                            renderSize.Width = targetWidth;
                            this.FullyVisiblePageCount = 2;
                        }
                        else
                        {
                            renderSize.Width = Math.Min(viewportSize.Width, targetWidth);
                            this.FullyVisiblePageCount = (renderSize.Width == targetWidth ? 2 : 1);
                        }
                    }
                    else
                    {
                        this.FullyVisiblePageCount = 1;
                    }
                }
                else
                {
                    this.FullyVisiblePageCount = ((this.ActualPageLayout == PageLayout.DoublePage) ? 2 : 1);
                }

                //Edge Case: In a scroll view if the render height is larger than view port height and by resizing the
                //the page width to reclaim the space of the horizontal scroll bar we are able decrease the render height
                //enough to clear the vertical scroll bar (reclaiming more space), recalculate the size fo the page to 
                //match the reclaimed width so the page is completely in view (without any scrolling.)
                var scrollParent = (ScrollViewer) Parent;
                // The page height that would result if the width were reduced by a fixed amount,
                // used below to see whether the page would then fit vertically.
                var scaleWidth = (viewportSize.Width - 30 - 2)*(pageSize.Height/pageSize.Width);
                if (sizeConstraint == SizeConstraint.FitWidth &&
                    renderSize.Height > viewportSize.Height && 
                    scaleWidth < viewportSize.Height && 
                    scrollParent.ComputedVerticalScrollBarVisibility != Visibility.Visible)
                {
                    // Switches to fitting the height, so the whole page shows without a vertical
                    // scroll.
                    _pageScale = viewportSize.Height / pageSize.Height;
                    renderSize = new Size(_pageScale * pageSize.Width, _pageScale * pageSize.Height);
                }
                else if (sizeConstraint == SizeConstraint.FitHeight &&
                         renderSize.Width > viewportSize.Width && 
                         (viewportSize.Height - 30 - 2) * (pageSize.Width / pageSize.Height) < 
                         viewportSize.Width
                         && scrollParent.ComputedHorizontalScrollBarVisibility != Visibility.Visible)
                {
                    // The mirror case: switches to fitting the width when the height overflows
                    // sideways.
                    _pageScale = viewportSize.Width / pageSize.Width;
                    renderSize = new Size(_pageScale * pageSize.Width, _pageScale * pageSize.Height);
                }

                renderSize.Width += PageMargin.Left + PageMargin.Right;
                renderSize.Height += PageMargin.Top + PageMargin.Bottom;
            }
            else
            {
                // With no page size or no viewport there is nothing to fit, so the page is drawn
                // unscaled.
                _pageScale = 1;
                renderSize = new Size(
                    pageSize.Width + PageMargin.Left + PageMargin.Right,
                    pageSize.Height + PageMargin.Top + PageMargin.Bottom);
            }
            return renderSize;
        }

        private void ScrollZoomViewPort(
            double zoom, double tx, double ty, Action actionAtEnd, double animTime)
        {
            // The zoom is recorded and pushed to the cache at the start, so pages render for the
            // target zoom while the animation runs.
            this._zoomLevel = zoom;
            this.UpdateOutputScale();
            var translate = ((this.RenderTransform as TransformGroup).Children[1] as TranslateTransform);

            // WPF requires AccelerationRatio plus DecelerationRatio to be at most 1. Here 0.8 +
            // 0.1 = 0.9.
            double yDecelerationRatio = 0.1;
            double xDecelerationRatio = yDecelerationRatio;
            double xAccelerationRatio = 0.8;

            var doubleAnim = new DoubleAnimation();
            doubleAnim.To = tx;
            doubleAnim.AccelerationRatio = xAccelerationRatio;
            doubleAnim.DecelerationRatio = xDecelerationRatio;
            doubleAnim.Duration = new Duration(TimeSpan.FromSeconds(animTime));
            // All four animations share the same duration, so translation and scale finish
            // together.
            translate.BeginAnimation(TranslateTransform.XProperty, doubleAnim);

            var doubleAnim2 = new DoubleAnimation();
            doubleAnim2.To = ty;
            doubleAnim2.AccelerationRatio = xAccelerationRatio;
            doubleAnim2.DecelerationRatio = yDecelerationRatio;
            doubleAnim2.Duration = new Duration(TimeSpan.FromSeconds(animTime));
            translate.BeginAnimation(TranslateTransform.YProperty, doubleAnim2);

            var scale = ((this.RenderTransform as TransformGroup).Children[0] as ScaleTransform);

            var doubleAnim3 = new DoubleAnimation();
            doubleAnim3.To = zoom;
            doubleAnim3.AccelerationRatio = xAccelerationRatio;
            doubleAnim3.DecelerationRatio = yDecelerationRatio;
            doubleAnim3.Duration = new Duration(TimeSpan.FromSeconds(animTime));
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, doubleAnim3);

            var doubleAnim4 = new DoubleAnimation();
            doubleAnim4.To = zoom;
            doubleAnim4.AccelerationRatio = xAccelerationRatio;
            doubleAnim4.DecelerationRatio = yDecelerationRatio;
            doubleAnim4.Duration = new Duration(TimeSpan.FromSeconds(animTime));

            // The callback is attached only to the last animation, so it runs once when the zoom
            // finishes.
            if (actionAtEnd != null)
                doubleAnim4.Completed += (s, e) => { actionAtEnd(); };

            scale.BeginAnimation(ScaleTransform.ScaleYProperty, doubleAnim4);
        }

        private void UpdateOutputScale()
        {
            // Output scale = zoom * page scale * layout scale. For example, 1.5 device scale, zoom
            // 2 and page scale 0.8 give 2.4. Only the horizontal factor M11 is used.
            _layoutScale = 1;
            var presentationSource =
                PresentationSource.FromVisual(this);
            var parentVisual = Parent as Visual;
            if (presentationSource != null
                && parentVisual != null)
            {
                _layoutScale = presentationSource.CompositionTarget.TransformToDevice.M11;
                var contentTransform =
                    parentVisual.TransformToAncestor(presentationSource.RootVisual) as Transform;
                if (contentTransform != null)
                {
                    _layoutScale *= contentTransform.Value.M11;
                }
            }
            if (this.PartCache != null)
            {
                this.PartCache.OutputScale = _zoomLevel * _pageScale * _layoutScale;
            }
        }

        private void AdjustTranslateToFit(double zoom, ref double xTranslate, ref double yTranslate)
        {
            // Shifts the translation so the zoomed content covers the view on every side. For
            // example, an extent at (10,10,800,600) zoomed by 2 becomes (20,20,1600,1200); moved
            // by +50 its left edge is at 70 against a view left of 10, so xTranslate drops by 60.
            var currentPageSize = PageSize;
            if (this.ActualPageLayout == PageLayout.FullSpreadPage)
            {
                double fillRatio = ActualWidth / (PageSize.Width * _pageScale);
                currentPageSize.Width *= fillRatio;
            }

            double leftOffset = PageMargin.Left;
            double topOffset = PageMargin.Top;
            int numPhysicalPages = (this.ActualPageLayout == PageLayout.DoublePage) ? 2 : 1;
            double extWidth = PageMargin.Left + PageMargin.Right + numPhysicalPages * _pageScale * currentPageSize.Width;
            double extHeight = PageMargin.Top + PageMargin.Bottom + _pageScale * currentPageSize.Height;
            var extRect = new Rect(leftOffset, topOffset, extWidth, extHeight);

            // viewXExt holds the vertical extent and viewYExt the horizontal one, each cut off at
            // the viewport edge.
            double viewXExt = extHeight;
            if (topOffset + viewXExt > ViewportHeight)
                viewXExt = ViewportHeight - topOffset;

            double viewYExt = extWidth;
            if (leftOffset + viewYExt > ViewportWidth)
                viewYExt = ViewportWidth - leftOffset;

            var viewRect = new Rect(leftOffset, topOffset, viewYExt, viewXExt);

            var target = extRect;
            target.Scale(zoom, zoom);

            target.Offset(xTranslate, yTranslate);
            // Each edge is checked on its own. If the scaled content is narrower than the view,
            // the right-edge check runs last and decides the result.
            if (target.Left > viewRect.Left) xTranslate -= (target.Left - viewRect.Left);
            if (target.Right < viewRect.Right) xTranslate += (viewRect.Right - target.Right);
            if (target.Top > viewRect.Top) yTranslate -= (target.Top - viewRect.Top);
            if (target.Bottom < viewRect.Bottom) yTranslate += (viewRect.Bottom - target.Bottom);
        }

        private void ShiftRectsToViewport(PageReference pageReference, Rect blockRect, Rect wordRect)
        {
            // Scrolls, rather than zooms, so the spoken block, or else the word, comes into view,
            // animating ScrollOffset over 0.25 s. An empty word rectangle leaves the scroll
            // unchanged.
            if (wordRect.IsEmpty) return;

            int numPhysicalPages = (this.ActualPageLayout == PageLayout.DoublePage) ? 2 : 1;
            var pageWidth = PageMargin.Left + PageMargin.Right + numPhysicalPages * _pageScale * PageSize.Width;
            var pageHeight = PageMargin.Top + PageMargin.Bottom + _pageScale * PageSize.Height;

            var extWidth = Math.Max(ViewportWidth, pageWidth);
            var extHeight = Math.Max(ViewportHeight, pageHeight);

            // Positions rectangles in viewport coordinates: the margin, plus the slack when the
            // page is smaller than the viewport, minus the current scroll.
            double leftOffset = PageMargin.Left + Math.Max(0, ViewportWidth - pageWidth) - ScrollOffset.X;
            double topOffset = PageMargin.Top + Math.Max(0, ViewportHeight - pageHeight) - ScrollOffset.Y;

            var pageNumber = GetPageNumber(pageReference);
            if (ActualPageLayout == PageLayout.DoublePage
                && (pageNumber & 1) == 0)
            {
                leftOffset += _pageScale * PageSize.Width;
            }

            var rectInView = false;
            var lineOnPage = false;

            double diffWidth = 0;
            double diffHeight = 0;

            blockRect.Scale(_pageScale, _pageScale);
            blockRect.Offset(leftOffset, topOffset);
            // The block rectangle is tried first. The word rectangle is tried on an axis only when
            // the block does not fit on that axis.
            rectInView = CheckRectInViewport(blockRect, false, ref diffWidth);
            lineOnPage = CheckRectInViewport(blockRect, true, ref diffHeight);

            wordRect.Scale(_pageScale, _pageScale);
            wordRect.Offset(leftOffset, topOffset);
            if (!rectInView) rectInView = CheckRectInViewport(wordRect, false, ref diffWidth);
            if (!lineOnPage) lineOnPage = CheckRectInViewport(wordRect, true, ref diffHeight);

            //Adjust the render transform based on the scroll offset
            var scroll = ScrollOffset;
            double ScrollOffsetX = scroll.X - diffWidth;
            double ScrollOffsetY = scroll.Y - diffHeight;

            // Clamps the new scroll to 0..(extent - viewport). The extents use Math.Max with the
            // viewport, so this range is never negative.
            ScrollOffsetX = Math.Max(0, Math.Min(extWidth - ViewportWidth, ScrollOffsetX));
            ScrollOffsetY = Math.Max(0, Math.Min(extHeight - ViewportHeight, ScrollOffsetY));

            BeginAnimation(ScrollOffsetProperty, new PointAnimation(new Point(ScrollOffsetX, ScrollOffsetY),
                new Duration(TimeSpan.FromSeconds(0.25))));
        }

        private bool CheckRectInViewport(Rect rect, bool doHeight, ref double offset)
        {
            // Returns true when the rectangle is inside the viewport or can fit, and then sets
            // offset to the shift that brings it in. For example, top -40, height 100 and a
            // viewport of 600 give offset 40. Returns false, leaving offset alone, when the
            // rectangle is larger than the viewport.
            if (doHeight)
            {
                if (rect.Top >= 0 && rect.Bottom <= ViewportHeight)
                {
                    return true;
                }
                else if (rect.Height <= ViewportHeight)
                {
                    if (rect.Top < 0) offset = -rect.Top;
                    else if (rect.Bottom > ViewportHeight) offset = ViewportHeight - rect.Bottom;
                    return true;
                }
            }
            else
            {
                if (rect.Left >= 0 && rect.Right <= ViewportWidth)
                {
                    return true;
                }
                else if (rect.Width <= ViewportWidth)
                {
                    if (rect.Left < 0) offset = -rect.Left;
                    else if (rect.Right > ViewportWidth) offset = ViewportWidth - rect.Right;
                    return true;
                }
            }

            return false;
        }

        private void PageLayoutChanged(PageLayout oldLayout, PageLayout newLayout)
        {
            // Upon transition from double-page to single-page layout, keep the reading position
            // static by setting the target page number to the page that is being read.
            if (oldLayout == PageLayout.DoublePage
                && newLayout == PageLayout.Flow)
            {
                var readingPage = PageReadingInProgress;
                if (readingPage.IsValid)
                {
                    PageNumber = GetPageNumber(PageReadingInProgress);
                }
            }
                // Upon transition from single-page to double-page layout with a reading position
                // visible, align the page so that the two pages are in synch.
            else if (oldLayout == PageLayout.Flow
                     && newLayout == PageLayout.DoublePage)
            {
                if (PageReadingInProgress.IsValid)
                {
                    // Moves to the even recto page so the page being read stays within the shown
                    // spread.
                    PageNumber = GetRectoPageNumber(GetPageNumber(PageReadingInProgress));
                }
            }
        }

        private void PageNumberChanged(double newPageNumber)
        {
            // Only the animated value is snapped. PageNumber itself keeps whatever was written to
            // it.
            if (!this.AllowFractionalPage)
            {
                newPageNumber = this.SnapToNearestPage(newPageNumber);
            }

            if (DocumentSource != null && this.UseAnimatedPageTransition)
            {
                this._prioritiesNeedUpdating = true;

                // The old animation's handler is detached so that only the latest page change
                // raises PageChangeCompleted.
                if (_currentAnimation != null)
                {
                    _currentAnimation.Completed -= PageNumberAnimation_Completed;
                }

                // An ease-in, ease-out spline lasting the transition's AnimationDuration.
                var spline = new KeySpline(0.25, 0, 0.25, 1);
                var keyframe = new SplineDoubleKeyFrame(
                    newPageNumber, KeyTime.FromTimeSpan(
                        TimeSpan.FromSeconds(this.Transition.AnimationDuration)),
                    spline);
                var doubleAnim = new DoubleAnimationUsingKeyFrames();
                doubleAnim.KeyFrames.Add(keyframe);
                doubleAnim.Completed += PageNumberAnimation_Completed;

                // The new animation replaces any running one, starting from the value currently
                // shown.
                BeginAnimation(AnimatedPageNumberProperty, doubleAnim);

                _currentAnimation = doubleAnim;
            }
            else
            {
                // Sets the local value, then removes any animation so that this value is the one
                // shown.
                AnimatedPageNumber = newPageNumber;
                BeginAnimation(AnimatedPageNumberProperty, null);
                OnPageChangeCompleted();
            }
        }

        private void AllowFractionalPageChanged(bool newAllowFractionalPage)
        {
            // Turning snapping off leaves the page alone. Turning it on snaps the current page
            // right away.
            if (!newAllowFractionalPage)
            {
                this.PageNumber = this.SnapToNearestPage(this.PageNumber);
            }
        }

        private void UpdatePageCachePriorities(TextPosition textPosition)
        {
            if (this.PartCache != null)
            {
                // Update priorities asynchronously to avoid cache collection modification errors.
                // The final update operation after this block should force the cache to
                // reorder itself.
                try
                {
                    this.PartCache.BeginPriorityUpdates();

                    // Builds one pseudo-page sequence: an unpaginated part counts as one, a
                    // paginated part as its page count. For example, parts [unpaginated, 5 pages,
                    // unpaginated] with the position on page 2 of part 1 give a count of 7 and a
                    // current index of 1 + 2 = 3.
                    var pseudoPageCount = 0;
                    var currentPseudoPageIndex = 0;
                    for (var partIndex = 0; partIndex < this.PartCache.PartCount; partIndex++)
                    {
                        if (!this.PartCache.IsPartPaginated(partIndex))
                        {
                            ++pseudoPageCount;
                            if (partIndex < textPosition.PartIndex)
                            {
                                ++currentPseudoPageIndex;
                            }
                        }
                        else
                        {
                            var partPageCount = this.PartCache.GetPartPageCount(partIndex);
                            pseudoPageCount += partPageCount;
                            if (partIndex < textPosition.PartIndex)
                            {
                                currentPseudoPageIndex += partPageCount;
                            }
                            else if (partIndex == textPosition.PartIndex)
                            {
                                // Compute the page reference for the text position. This will
                                // return the last visible page if the text cursor is beyond the
                                // valid text in the last block.
                                PageReference textPageReference =
                                    this.PartCache.DocumentStructure.GetPageReference(
                                    textPosition);
                                currentPseudoPageIndex += textPageReference.PageWithinPart;
                            }
                        }
                    }

                    SetPriorities(pseudoPageCount, currentPseudoPageIndex);
                }
                finally
                {
                    // The finally block makes sure EndPriorityUpdates runs even when ranking
                    // throws, so the cache is not left mid-update.
                    this.PartCache.EndPriorityUpdates();
                }
            }
        }

        private void UpdatePageCachePriorities(double pageNumber)
        {
            if (this.PartCache != null)
            {
                // Update priorities asynchronously to avoid cache collection modification errors.
                // The final update operation after this block should force the cache to
                // reorder itself.
                try
                {
                    this.PartCache.BeginPriorityUpdates();

                    // Rounding picks which part the page falls in. Only that part index is used
                    // below.
                    PageReference pageReference = (GetPageReference((int)Math.Round(pageNumber)));

                    // We consider a pseudo-page to include only a single page in a part that
                    // is being measured for pagination, so that the pages encountered first
                    // get the highest priority.
                    var pseudoPageCount = 0;
                    // Starts from the page number and adds one for each unpaginated part before
                    // the page's part. For example, page 3 with one unpaginated part in front
                    // gives 4.
                    var currentPseudoPageIndex = pageNumber;
                    for (var partIndex = 0; partIndex < this.PartCache.PartCount; partIndex++)
                    {
                        if (!this.PartCache.IsPartPaginated(partIndex))
                        {
                            ++pseudoPageCount;
                            if (partIndex < pageReference.PartIndex)
                            {
                                ++currentPseudoPageIndex;
                            }
                        }
                        else
                        {
                            pseudoPageCount +=
                                this.PartCache.GetPartPageCount(partIndex);
                        }
                    }

                    SetPriorities(pseudoPageCount, currentPseudoPageIndex);
                }
                finally
                {
                    this.PartCache.EndPriorityUpdates();
                }
            }
        }

        private void SetPriorities(int pseudoPageCount, double currentPseudoPageIndex)
        {
            // Priority = count - |current + adjust - index|, which is highest next to the current
            // page. With count 7 and current 3 in Flow, indexes 3, 4 and 2 get 6.75, 6.25 and
            // 5.75. With -0.25 in other layouts, 2 outranks 4.
            double startingIndexAdjust = ActualPageLayout == PageLayout.Flow ? 0.25 : -0.25;

            var pseudoIndex = 0;
            for (var partIndex = 0; partIndex < PartCache.PartCount; partIndex++)
            {
                if (!PartCache.IsPartPaginated(partIndex))
                {
                    var priority = pseudoPageCount - Math.Abs(
                        currentPseudoPageIndex + startingIndexAdjust -
                        pseudoIndex);
                    // Unpaginated parts get a pagination priority, and the pages of paginated
                    // parts get a rendering priority. Both use the same shared pseudo index.
                    PartCache.SetPartPaginationPriority(partIndex, priority);
                    ++pseudoIndex;
                }
                else
                {
                    for (var pageIndexWithinPart = 0;
                         pageIndexWithinPart < PartCache.GetPartPageCount(partIndex);
                         pageIndexWithinPart++)
                    {
                        var priority = pseudoPageCount - Math.Abs(
                            currentPseudoPageIndex + startingIndexAdjust -
                            pseudoIndex);
                        PartCache.SetPageRenderingPriority(
                            new PageReference(partIndex, pageIndexWithinPart),
                            priority);
                        ++pseudoIndex;
                    }
                }
            }
        }

        private void PageNumberAnimation_Completed(object sender, EventArgs e)
        {
            // Redraws the final frame at rest before notifying listeners.
            this.InvalidateVisual();
            OnPageChangeCompleted();
        }

        private void OnPageChangeCompleted()
        {
            // Copying the handler into a local avoids a race if the last subscriber leaves between
            // the null check and the call.
            EventHandler handler = this.PageChangeCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private bool ShouldUseDoublePageLayout(Size viewportSize)
        {
            // Documents whose pagination changes use double pages in any viewport at least as wide
            // as it is tall.
            if (this.PartCache.DocumentStructure.DoesPaginationChange)
            {
                // The portrait setting for flow documents always puts image anchors left of
                // text content, as it is much more readable to have the image upfront with
                // a succinct description..
                return (viewportSize.Width >= viewportSize.Height);
            }
            else
            {
                // Fixed pages are compared by how much scaled page area each layout would show.
                var pageSize = PageSize;

                double viewportWidth = viewportSize.Width;
                double viewportHeight = viewportSize.Height;
                // Assume the page has a fixed size.
                double singlePageArea = pageSize.Width * pageSize.Height;
                double doublePageArea = 2.0 * pageSize.Width * pageSize.Height;

                // Compute the scale factors for single and double page views.
                double singlePageScaleFactorHeight = viewportHeight / pageSize.Height;
                double singlePageScaleFactorWidth = viewportWidth / pageSize.Width;
                double doublePageScaleFactor =
                    viewportWidth / (2.0 * pageSize.Width);

                // Scale factors can be negative, but it doesn’t matter for this computation.
                double smallestSinglePageScaleFactor =
                    Math.Min(singlePageScaleFactorHeight, singlePageScaleFactorWidth);
                double smallestDoublePageScaleFactor =
                    Math.Min(singlePageScaleFactorHeight, doublePageScaleFactor);

                //If Fit height then large width
                if (SizeConstraint == SizeConstraint.FitHeight)
                {
                    // Under FitHeight, double pages are used only when two pages scaled to the
                    // viewport height fit the width.
                    return viewportWidth > singlePageScaleFactorHeight*2*pageSize.Width;
                }

                // Which page displays more content?
                return smallestDoublePageScaleFactor * smallestDoublePageScaleFactor *
                    doublePageArea >
                    smallestSinglePageScaleFactor * smallestSinglePageScaleFactor *
                    singlePageArea;

            }
        }

        private void RenderReadLogicRect(DrawingContext drawingContext, Rect rect)
        {
            if (!rect.IsEmpty)
            {
                // A new frozen pen is made on each call. The stroke is centred on the outline, so
                // a thickness of 5 on a rectangle inflated by 5 covers 2.5 to 7.5 units outside
                // the target.
                var pen = new Pen();
                pen.Brush = new SolidColorBrush(Colors.Khaki);
                pen.Thickness = 5.0d;
                pen.Freeze();

                var rect2 = rect;
                rect2.Inflate(5.0d, 5.0d);
                drawingContext.DrawRoundedRectangle(null, pen, rect2, 3.0d, 3.0d);
            }
        }

        /// <summary>
        /// A hook for subclasses, called with both transitions when the property changes. The base
        /// version does nothing.
        /// </summary>
        protected virtual void TransitionChanged(ITransition oldTransition, ITransition newTransition)
        {
            // Most page canvases will not care about the transition being used.
            return;
        }
        #endregion

        #region Page number utilities

        private static int GetRectoPageNumber(int pageNumber)
        {
            // Clearing the low bit after adding 1 rounds odd numbers up to the next even one: 3 ->
            // 4, 4 -> 4, 0 -> 0, -1 -> 0.
            return (pageNumber + 1) & ~0x1;
        }

        #endregion

        #region Rect utilities

        private static Rect TransformRect(Rect rect, Point origin, double scale)
        {
            // Scales about the origin, then moves to the drawing origin. Rect is a value type, so
            // the caller's rectangle is not modified.
            rect.Scale(scale, scale);
            rect.Offset(origin.X, origin.Y);
            return rect;
        }

        #endregion
    }
}
