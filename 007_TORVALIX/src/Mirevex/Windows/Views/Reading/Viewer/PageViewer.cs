/*
 * Displays a paginated document inside the templated scroll viewer and page canvas. It turns or
 * scrolls pages from keys, routed commands, mouse drags that start in the viewport margin, and
 * touch swipes or edge taps. In ReadLogic view, page steps go through BlockNavigator, which zooms
 * block by block. PageReader, created on Loaded and disposed on Unloaded, drives read-aloud.
 * PageNumber and CurrentPosition update each other through their change callbacks, and the
 * _isSettingPageNumberFromPosition flag guards that loop. Most members dereference the template
 * parts or the reader, so they need OnApplyTemplate and Loaded to have run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Mirevex.Windows.Views.Reading.Controls;
using TORVALIX.Mirevex.Windows.Views.Reading.Reader;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Globalization;
using TORVALIX.Messaging;
using TORVALIX.Windows;
using TORVALIX.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using Point = System.Windows.Point;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    /// <summary>
    /// ContentControl used to display a content, the default template constrains either the width and/or the height depending on the SizeConstraint
    /// </summary>
    [TemplatePart(Name = "PART_ScrollViewer", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "PART_PageCanvas", Type = typeof(PageCanvas))]
    public class PageViewer : System.Windows.Controls.Control, IEventSink<DocumentStructureReadyMessage>, 
        IEventSink<BookActionMessage>, IBlockNavigatable, IEventSink<PartCacheLoadingStatus>, IEventSink<ViewChangeMessage>
    {
        /// <summary>
        /// Animation time that ResetScrollZoomViewPort substitutes whenever a caller passes a
        /// negative time. PageViewPropertyChanged, PreviousPage and NextPage all pass -1.0 to
        /// select it. It is handed unchanged to PageCanvas.ResetScrollZoomViewPort.
        /// </summary>
        private const double readLogicAnimTime = 1.0;

        /// <summary>
        /// Raised at the end of PageCanvas_PageChangeCompleted, after any queued ReadLogic step has
        /// been re-issued and the queued command has been reset to Stay.
        /// </summary>
        public event EventHandler PageChangeCompleted;
        
        public FlowRenderingSettings RenderingSettings
        {
            get
            {
                return (FlowRenderingSettings)GetValue(RenderingSettingsProperty);
            }
            set
            {
                SetValue(RenderingSettingsProperty, value);
            }
        }

        /// <summary>
        /// Starts false and becomes true on the first PartCacheLoadingStatus with status Idle.
        /// Nothing in this class sets it back to false. Until it is true, the TogglePlayPause
        /// command cannot execute and ToggleAudio book actions are ignored.
        /// </summary>
        private bool _bAudioPlaybackOk = false; 
        /// <summary>
        /// Resolved once in the constructor and used both for the message subscriptions and for
        /// publishing from ClearTextSelection. ProcessReadLogic resolves its own instance from the
        /// service locator instead of using this field.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Restores the block zoom to the identity. ZoomLevelPropertyChanged multiplies ZoomLevel
        /// by _defaultZoom, so after this call a ZoomLevel of 1.5 gives a canvas zoom of exactly
        /// 1.5.
        /// </summary>
        private void resetDefaultZoomAndTrans()
        {
            _defaultZoom = 1.0;
            _defaultXTrans = 0.0;
            _defaultYTrans = 0.0;
        }

        /// <summary>
        /// Records the zoom and shift that ScrollZoomToBlock applied, so later ZoomLevel changes
        /// scale relative to the block zoom. For example, a block zoom of 4.0 with ZoomLevel 1.5
        /// gives a canvas zoom of 6.0.
        /// </summary>
        private void setDefaultZoomAndTrans(double zoom, double xTrans, double yTrans)
        {
            _defaultZoom = zoom;
            _defaultXTrans = xTrans;
            _defaultYTrans = yTrans;
        }

        /// <summary>
        /// Reacts to PageView changes. Going from ReadLogic to Original clears the highlight rect
        /// and animates the zoom back out. Going into ReadLogic sets up the block navigator and
        /// steps to the first block. Any other transition needs no work here.
        /// </summary>
        private static void PageViewPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            PageViewer pageViewer = obj as PageViewer;
            PageViewType pvtOld = (PageViewType)e.OldValue;
            PageViewType pvtNew = (PageViewType)e.NewValue;

            // check for big particular things we want to do when changing views
            // transitioning to normal could be from anything
            switch (pvtNew)
            {
                case PageViewType.Original:
                    if (pvtOld == PageViewType.ReadLogic)
                    {
                        // The highlight rect is removed before the zoom-out animation starts, not
                        // after it.
                        pageViewer.pageCanvas.ClearReadLogicRect();
                        Action actionNormal = delegate
                        {
                            // Set only by the TogglePlayPause command handler when it leaves
                            // ReadLogic. It is cleared before toggling, so playback toggles once
                            // per request after the zoom-out animation has ended.
                            if (pageViewer._playTogglePauseAudioOnLayoutChange)
                            {
                                pageViewer._playTogglePauseAudioOnLayoutChange = false;
                                pageViewer.TogglePlayPause();
                            }
                        };
                        // Passing -1.0 selects readLogicAnimTime. The delegate runs when the
                        // canvas finishes its reset.
                        pageViewer.ResetScrollZoomViewPort(actionNormal, -1.0);
                    }
                    break;

                case PageViewType.ReadLogic:
                    // The same 4.0 zoom is used in BlockNavigate when the navigator has to be
                    // recreated.
                    double zoom = 4.0;
                    // The point and page come from the last ToggleGuidedZoom ViewChangeMessage.
                    // The point is cleared right after, so it seeds only this one initialization,
                    // while the page value is kept.
                    pageViewer.blockNavigator.Initialize(pageViewer, zoom, pageViewer._selectedPointForReadLogic, pageViewer._selectedPageForReadLogic);
                    pageViewer._selectedPointForReadLogic = null;
                    // this goes to the first target in this page, but not forward to next page
                    pageViewer.NextPage();
                    break;
            }
        }

        /// <summary>
        /// Applies ZoomLevel to the canvas as ZoomLevel × _defaultZoom, with no completion
        /// callback. For example, after a ReadLogic reset the default is 1.0, so ZoomLevel 1.0
        /// shows the page unzoomed. The change is dropped while the template part is still null.
        /// </summary>
        private static void ZoomLevelPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            PageViewer pageViewer = obj as PageViewer;
            Action actionAtEnd = null;
            if ((pageViewer != null) && (pageViewer.pageCanvas != null))
            {
                double zoom = (double)e.NewValue * pageViewer._defaultZoom;
                pageViewer.pageCanvas.ZoomCanvas(zoom, actionAtEnd);
            }
        }

        /// <summary>
        /// Forwards the panning flag to the canvas. Like zoom, the change is dropped while
        /// pageCanvas is null.
        /// </summary>
        private static void IsPanningInZoomPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var pageViewer = obj as PageViewer;
            if ((pageViewer != null) && (pageViewer.pageCanvas != null))
            {
                pageViewer.pageCanvas.IsPanningInZoom = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// Rebuilds the canvas transition object whenever PageTransition changes.
        /// UpdatePageCanvasTransition ignores the call before the template is applied.
        /// </summary>
        private static void OnPageTransitionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((PageViewer)obj).UpdatePageCanvasTransition();
        }

        /// <summary>
        /// The position and page-number callbacks feed each other. A position sets the page, and a
        /// page sets its first position, unless the page was itself derived from a position.
        /// </summary>
        private static void CurrentPositionPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((PageViewer)obj).CurrentPositionChanged((TextPosition)e.NewValue);
        }

        private static void PageNumberPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((PageViewer)obj).PageNumberChanged((double)e.NewValue);
        }

        /// <summary>
        /// Tells WPF that this control supports scrolling itself. Paging keys are also taken in
        /// OnKeyDown.
        /// </summary>
        protected override bool HandlesScrolling
        {
            get { return true; }
        }

        static PageViewer()
        {
            // Points the default style key at PageViewer, so the theme style that supplies
            // PART_ScrollViewer and PART_PageCanvas is looked up by this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PageViewer), new FrameworkPropertyMetadata(typeof(PageViewer)));
        }

        public PageViewer()
        {
            // Wires the navigation and read-aloud commands and the Loaded/Unloaded lifecycle.
            // _pageReader exists only between Loaded and Unloaded, so PreviousPage, NextPage,
            // TogglePlayPause and OnTouchDown assume the control is loaded.
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            CommandBindings.Add(new CommandBinding(NavigationCommands.PreviousPage, PreviousPage_Executed, PreviousPage_CanExecute));
            CommandBindings.Add(new CommandBinding(NavigationCommands.NextPage, NextPage_Executed, NextPage_CanExecute));
            // Both the routed TogglePlayPause command and the Ctrl+P key binding below reach the
            // command handler. That handler first leaves ReadLogic when it is active.
            CommandBindings.Add(new CommandBinding(Commands.TogglePlayPause, TogglePlayPause, CanTogglePlayPause));
            CommandBindings.Add(new CommandBinding(Commands.ToggleTextSelectionMode, (sender, args) =>
            {
                // Flipping the mode affects touch handling: OnTouchDown, OnTouchMove and OnTouchUp
                // do no paging or panning while it is true.
                IsInTextSelectionMode = !IsInTextSelectionMode;
            }));
            InputBindings.Add(new KeyBinding(Commands.TogglePlayPause, Key.P, ModifierKeys.Control));

            Loaded += (sender, args) =>
            {
                // A new reader is created on every load, and its state is mirrored into
                // ReadAlongState through OnReadAlongStateChanged. The four subscriptions route the
                // published messages to the HandleEvent overloads.
                _pageReader = new PageReader();
                _pageReader.StateChanged += OnReadAlongStateChanged;
                _eventAggregator.Subscribe<DocumentStructureReadyMessage>(this);
                _eventAggregator.Subscribe<BookActionMessage>(this);
                _eventAggregator.Subscribe<PartCacheLoadingStatus>(this);
                _eventAggregator.Subscribe<ViewChangeMessage>(this);
            };

            Unloaded += (sender, args) =>
            {
                // Reverses everything done in Loaded. After this, _pageReader is null until the
                // next Loaded.
                _pageReader.Dispose();
                _pageReader.StateChanged -= OnReadAlongStateChanged;
                _pageReader = null;
                _eventAggregator.Unsubscribe<DocumentStructureReadyMessage>(this);
                _eventAggregator.Unsubscribe<BookActionMessage>(this);
                _eventAggregator.Unsubscribe<PartCacheLoadingStatus>(this);
                _eventAggregator.Unsubscribe<ViewChangeMessage>(this);
            };
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // PageUp and PageDown call the same methods as the navigation commands, so ReadLogic
            // block stepping and in-page scrolling apply to them too. Other keys are left
            // unhandled.
            switch (e.Key)
            {
                case Key.PageUp:
                    PreviousPage();
                    e.Handled = true;
                    break;

                case Key.PageDown:
                    NextPage();
                    e.Handled = true;
                    break;
            }
        }

        #region local vars
        // Used when the user scrolls through the book (aka page change)
        private static readonly Duration scrollAnimationDuration = new Duration(TimeSpan.FromMilliseconds(300));
        private static readonly TimeSpan pageLogicScrollTime = TimeSpan.FromMilliseconds(300);

        // Reader for playing audio
        private PageReader _pageReader;

        // Document structure for detecting block position changes
        private IDocumentStructure _documentStructure = null;

        // Object used to identifiy the fist position on a page when setting the page number
        private bool _isSettingPageNumberFromPosition = false;

        // Command to execute after shifting to a new page
        // This is used by readlogic to go back to the prior ReadLogic rect after the page has changed
        private BlockNavigateCommand commandToExecuteAfterReadLogicPageChange = BlockNavigateCommand.Stay;
        /// <summary>
        /// Starts true. It is set true right before ReadLogic-driven page changes and cleared by
        /// PageNumberChanged after every page change, so it covers a single change. While it is
        /// true and a command is queued, IsPageBackAllowed and IsPageForwardAllowed report true.
        /// </summary>
        private bool _isPageChangeInitiatedByReadLogic = true;
        /// <summary>
        /// A one-shot request to toggle playback once the ReadLogic zoom-out has completed.
        /// </summary>
        private bool _playTogglePauseAudioOnLayoutChange = false;
        /// <summary>
        /// The tap point and page captured by HandleEvent(ViewChangeMessage), used to seed
        /// BlockNavigator.Initialize. The point is nulled after each use, and the page starts at
        /// -1.
        /// </summary>
        private Point? _selectedPointForReadLogic = null;
        private int _selectedPageForReadLogic = -1;

        // The control parts used in the control template

        /// <summary>
        /// Get the scroll viewer part
        /// </summary>
        private AnimatableScrollViewer scrollViewer;

        /// <summary>
        /// Get the page canvas part
        /// </summary>
        private PageCanvas pageCanvas;

        // navigates forward and backward through the current block, or from block to block
        private BlockNavigator blockNavigator = new BlockNavigator();

        /// <summary>
        /// Drag gesture state. The button-down or touch-down handlers capture it, and the move and
        /// up handlers read it. isPageTransitioning stays true from the press until the release.
        /// </summary>
        private bool isPageTransitioning, isPageForwardAllowed, isPageBackAllowed;
        private bool isForwardScrollPossible, isBackScrollPossible;
        /// <summary>
        /// Holds the drag start point, or the last pan anchor while IsPanningInZoom is true.
        /// </summary>
        private Point ptMouseStart;
        /// <summary>
        /// The horizontal offset at the press and the largest reachable offset, ExtentWidth −
        /// ViewportWidth. The drag maths interpolates between 0, the initial offset and this
        /// maximum.
        /// </summary>
        private double initialScrollOffset, maximumScrollOffset;
        /// <summary>
        /// The page the drag started from, already snapped to a whole page.
        /// </summary>
        private double initialPageNumber;

        // default zoom (from block presentation) and translation in x and y (also when zoomed from blocks, to center the zoom in the block)
        private double _defaultZoom = 1.0;
        private double _defaultXTrans = 0.0;
        private double _defaultYTrans = 0.0;

        #endregion

        #region Dependency properties

        /// <summary>
        /// Dependency property for the document source
        /// </summary>
        public static readonly DependencyProperty DocumentSourceProperty = DependencyProperty.Register(
            "DocumentSource",
            typeof(IDocumentSource),
            typeof(PageViewer),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Dependency property for page layout (assumes a single animation direction - i.e., vertical, or horizontal)
        /// </summary>
        public static readonly DependencyProperty PageLayoutProperty = DependencyProperty.Register(
            "PageLayout",
            typeof(PageLayout),
            typeof(PageViewer),
            new FrameworkPropertyMetadata(PageLayout.Recto));

        /// <summary>
        /// Dependency property for actual page layout (should equal PageLayout except when the DocumentStructure changes
        /// and until PageChangeTransitionCompleted has been reached
        /// </summary>
        public static readonly DependencyProperty ActualPageLayoutProperty = DependencyProperty.Register(
            "ActualPageLayout",
            typeof(PageLayout),
            typeof(PageViewer));

        /// <summary>
        /// Dependency property for the fully visilbe page count (should always be a whole number except when in two-page layout the final
        /// recto page is alone - then the final page can overlap the canvas
        /// </summary>
        public static readonly DependencyProperty FullyVisiblePageCountProperty = DependencyProperty.Register(
            "FullyVisiblePageCount",
            typeof(int),
            typeof(PageViewer),
            new PropertyMetadata(0));

        /// <summary>
        /// Dependency property to constrain the content based on width, height or both (WidthAndHeight)
        /// </summary>
        public static readonly DependencyProperty SizeConstraintProperty = DependencyProperty.Register(
            "SizeConstraint",
            typeof(SizeConstraint),
            typeof(PageViewer),
            new FrameworkPropertyMetadata(SizeConstraint.FitWidthAndHeight, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Dependency property for the page view setting (Nomal, FitWidth, FitHeight, FitWidthAndHeight, ReadLogic)
        /// FitWidth displays one or two pages fitted horizontally, the content can be scrolled vertically
        /// FitHeight displays one or two pages fitted vertically, the content can be scrolled horizontally
        /// FitWidthAndHeight displays one page constrained to the viewport both horizontally and vertically
        /// ReadLogic displays based on a logical hierarchy (sentence, paragraph, image, page)
        /// </summary>
        public static readonly DependencyProperty PageViewProperty = DependencyProperty.Register(
            "PageView", 
            typeof(PageViewType), 
            typeof(PageViewer),
            new FrameworkPropertyMetadata(PageViewType.Original, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PageViewPropertyChanged));

        /// <summary>
        /// Dependency property for the zoom level
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(
            "ZoomLevel",
            typeof(double),
            typeof(PageViewer),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ZoomLevelPropertyChanged));

        /// <summary>
        /// Dependency property for IsPanningInZoom
        /// </summary>
        public static readonly DependencyProperty IsPanningInZoomProperty = DependencyProperty.Register(
            "IsPanningInZoom",
            typeof(bool),
            typeof(PageViewer),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsPanningInZoomPropertyChanged));

        /// <summary>
        /// Dependency property for IsInTextSelectionMode
        /// </summary>
        public static readonly DependencyProperty IsInTextSelectionModeProperty = DependencyProperty.Register(
            "IsInTextSelectionMode",
            typeof(bool),
            typeof(PageViewer),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Dependency property for rendering settings - only setting at the moment is whether to apply page zoom or text zoom to text
        /// </summary>
        public static readonly DependencyProperty RenderingSettingsProperty = DependencyProperty.Register(
            "RenderingSettings",
            typeof(FlowRenderingSettings),
            typeof(PageViewer),
            new FrameworkPropertyMetadata(FlowRenderingSettings.DefaultSettings));

        /// <summary>
        /// Dependency property for PageTransition
        /// </summary>
        public static readonly DependencyProperty PageTransitionProperty = DependencyProperty.Register(
            "PageTransition",
            typeof(PageTransition),
            typeof(PageViewer),
            new FrameworkPropertyMetadata(PageTransition.Sweep, OnPageTransitionChanged));

        /// <summary>
        /// Dependency property for the current position (indep. of view and page transition)
        /// </summary>
        public static readonly DependencyProperty CurrentPositionProperty = DependencyProperty.Register(
            "CurrentPosition",
            typeof(TextPosition),
            typeof(PageViewer),
            new FrameworkPropertyMetadata(
                TextPosition.Invalid,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                CurrentPositionPropertyChanged));

        /// <summary>
        /// Dependency property for the current page number
        /// </summary>
        public static readonly DependencyProperty PageNumberProperty = DependencyProperty.Register(
            "PageNumber",
            typeof(double),
            typeof(PageViewer),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PageNumberPropertyChanged));

        /// <summary>
        /// Dependency property for when the current page is actually not a whole page number (especially when animating)
        /// </summary>
        public static readonly DependencyProperty AllowFractionalPageProperty = DependencyProperty.Register(
            "AllowFractionalPage",
            typeof(bool),
            typeof(PageViewer));

        /// <summary>
        /// Key for the settable ReadAlongState
        /// </summary>
        private static readonly DependencyPropertyKey ReadAlongStateKey =
            DependencyProperty.RegisterReadOnly(
            "ReadAlongState",
            typeof(ReadAlongState),
            typeof(PageViewer),
            new FrameworkPropertyMetadata(ReadAlongState.NotReady));

        /// <summary>
        /// Dependency property for the read along state (from text reader)
        /// </summary>
        public static readonly DependencyProperty ReadAlongStateProperty = ReadAlongStateKey.DependencyProperty;
        #endregion

        #region Event Handlers

        /// <summary>
        /// Gets or sets the document source to be displayed
        /// </summary>
        public IDocumentSource DocumentSource
        {
            get { return (IDocumentSource)GetValue(DocumentSourceProperty); }
            set { SetValue(DocumentSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the PageLayout
        /// </summary>
        public PageLayout PageLayout
        {
            get { return (PageLayout)GetValue(PageLayoutProperty); }
            set { SetValue(PageLayoutProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ActualPageLayout
        /// </summary>
        public PageLayout ActualPageLayout
        {
            get { return (PageLayout)GetValue(ActualPageLayoutProperty); }
            set { SetValue(ActualPageLayoutProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Fully Visible Page Count
        /// </summary>
        public int FullyVisiblePageCount
        {
            get { return (int)GetValue(FullyVisiblePageCountProperty); }
            set { SetValue(FullyVisiblePageCountProperty, value); }
        }

        /// <summary>
        /// Gets or sets the SizeConstraint
        /// </summary>
        public SizeConstraint SizeConstraint
        {
            get { return (SizeConstraint)GetValue(SizeConstraintProperty); }
            set { SetValue(SizeConstraintProperty, value); }
        }

        /// <summary>
        /// Gets or sets PageView
        /// </summary>
        public PageViewType PageView
        {
            get { return (PageViewType)GetValue(PageViewProperty); }
            set { SetValue(PageViewProperty, value); }
        }

        /// <summary>
        /// Gets or sets ZoomLevel
        /// </summary>
        public double ZoomLevel
        {
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }

        /// <summary>
        /// Gets or sets IsPanningInZoom
        /// </summary>
        public bool IsPanningInZoom
        {
            get { return (bool)GetValue(IsPanningInZoomProperty); }
            set { SetValue(IsPanningInZoomProperty, value); }
        }

        /// <summary>
        /// Gets or sets IsInTextSelectionMode
        /// </summary>
        public bool IsInTextSelectionMode
        {
            get { return (bool)GetValue(IsInTextSelectionModeProperty); }
            set { SetValue(IsInTextSelectionModeProperty, value); }
        }

        /// <summary>
        /// Gets or sets PageTransition
        /// </summary>
        public PageTransition PageTransition
        {
            get { return (PageTransition)GetValue(PageTransitionProperty); }
            set { SetValue(PageTransitionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the position that the current page is based on
        /// </summary>
        public TextPosition CurrentPosition
        {
            get { return (TextPosition)GetValue(CurrentPositionProperty); }
            set { SetValue(CurrentPositionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the current page number
        /// </summary>
        public double PageNumber
        {
            get { return (double)GetValue(PageNumberProperty); }
            set { SetValue(PageNumberProperty, value); }
        }

        /// <summary>
        /// Gets or sets AllowFractionalPage
        /// </summary>
        public bool AllowFractionalPage
        {
            get { return (bool)GetValue(AllowFractionalPageProperty); }
            set { SetValue(AllowFractionalPageProperty, value); }
        }

        /// <summary>
        /// Gets the unzoomed page size
        /// </summary>
        public Size UnzoomedPageSize
        {
            get
            {
                // Reads the canvas directly, so the template must have been applied.
                return pageCanvas.PageSize;
            }
        }
        
        /// <summary>
        /// Gets or sets the ReadAlongState
        /// </summary>
        public ReadAlongState ReadAlongState
        {
            get { return (ReadAlongState)GetValue(ReadAlongStateProperty); }
            // Set only from OnReadAlongStateChanged, which mirrors the reader's state into this
            // read-only property for bindings.
            protected set { SetValue(ReadAlongStateKey, value); }
        }

        /// <summary>
        /// picks out whether we are in Readlogic View - doc struct is non null and read logic
        /// </summary>
        public bool IsReadLogicActive
        {
            get
            {
                // All four conditions must hold. For example, with PageView set to ReadLogic but
                // no DocumentStructureReadyMessage received yet, this is false, and paging behaves
                // as in the normal views.
                return PageView == PageViewType.ReadLogic && _documentStructure != null && (_documentStructure.ReadLogicExtensions != null) && _documentStructure.ReadLogicExtensions.HasReadLogic;
            }
        }

        /// <summary>
        /// picks out whether ReadLogic can be displayed - doc struct is non null and read logic OR using Screen Reader
        /// </summary>
        public bool IsReadLogicAvailable
        {
            get
            {
                // True when the structure reports read logic, or when accessible mode is on and a
                // screen reader is detected. So it can be true while IsReadLogicActive stays false
                // for the same document. HandleEvent(ViewChangeMessage) checks it before switching
                // to ReadLogic.
                return (_documentStructure != null && (_documentStructure.ReadLogicExtensions != null) && _documentStructure.ReadLogicExtensions.HasReadLogic)
                    || (UserSettings.Instance.EnableAccessibleMode
                    && TORVALIX.Core.Accessibility.ScreenReaderDetector.Instance.IsScreenReaderAvailable());
            }
        }

        ///
        /// gets the scale fator for the viewport compared to originla page size
        /// 
        public double ScaleForPagesToViewport
        {
            get
            {
                // Like UnzoomedPageSize, it needs the template to have been applied.
                return pageCanvas.PageScale;
            }
        }

        public Size ViewportSize
        {
            get { return new Size(scrollViewer.ViewportWidth, scrollViewer.ViewportHeight); }
        }

        public ImageSource Thumbnail
        {
             get {
                 // Renders the canvas into a new bitmap on every read. The size is ActualWidth ×
                 // ActualHeight, rounded by Convert.ToInt32 (half to even), at 96 DPI.
                 // RenderTargetBitmap rejects a zero pixel size, so the control must already be
                 // laid out.
                 RenderTargetBitmap bmp = new RenderTargetBitmap(Convert.ToInt32(this.ActualWidth), Convert.ToInt32(this.ActualHeight), 96, 96, PixelFormats.Pbgra32);
                 bmp.Render(pageCanvas);
                 return bmp;
             }
        }

        /// <summary>
        /// Return a list of flattened reading blocks for a single page
        /// </summary>
        /// <param name="pageNumber"></param>
        /// <returns></returns>
        public List<BlockInfo> GetReadingBlocksForReadLogic(int pageNumber)
        {
            // Takes the canvas's blocks for one page and drops folios, surrounds and blocks with
            // an empty rect. What remains is the list of blocks that ReadLogic steps through.
            var blocks = pageCanvas.GetPageBlocks(pageNumber);
            blocks.RemoveAll(item => item.IsFolio || item.IsSurround || item.BlockRect.IsEmpty);
            return blocks;
        }

        /// <summary>
        /// returns true if the pageIndex given is actaully currently on-screen
        /// </summary>
        public bool IsPageOnScreen(int pageIndexArg)
        {
            // Checks whether the page is visible. For example, in Verso (spread) layout with
            // PageNumber 4, page 3 is also on screen; with PageNumber 3, page 4 is. PageNumber 0
            // never pairs with a page -1. The first test compares the double PageNumber with the
            // index exactly.
            bool onscreen = this.PageNumber == pageIndexArg;
            // check for verso
            onscreen |= this.ActualPageLayout == PageLayout.Verso && this.PageNumber % 2 == 0 && this.PageNumber - 1 == pageIndexArg
                && this.PageNumber != 0;
            // check for recto
            onscreen |= this.ActualPageLayout == PageLayout.Verso && this.PageNumber % 2 == 1 && this.PageNumber + 1 == pageIndexArg;
            return onscreen;
        }

        /// <summary>
        /// Called from BlockNavigateCommand to step forward and backward through the blocks of this document
        /// </summary>
        public void BlockNavigate(BlockNavigateCommand command)
        {
            // Exit drops the navigator. Forward and Backward create it on demand, with zoom 4.0
            // and the pending tap point, and then step. Stay and any other value do nothing.
            switch (command)
            {
                case BlockNavigateCommand.Exit:
                    if (blockNavigator != null)
                    {
                        blockNavigator = null;
                    }
                    break;

                case BlockNavigateCommand.Forward:
                case BlockNavigateCommand.Backward:
                    if (blockNavigator == null)
                    {
                        blockNavigator = new BlockNavigator();
                        double zNavigate = 4.0;
                        // The tap point is consumed here just as in PageViewPropertyChanged, so a
                        // later re-creation starts without it.
                        blockNavigator.Initialize(this, zNavigate, this._selectedPointForReadLogic, this._selectedPageForReadLogic);
                        _selectedPointForReadLogic = null;
                    }
                    blockNavigator.Navigate(command);
                    break;

                default:
                    break;
            }
        }

        public void ScrollZoomToBlock(int pageIndex, Rect rect, double zoom)
        {
            double dXTrans, dYTrans;
            // The canvas shifts and zooms so that the rect on the page fills the viewport, and
            // reports the translation it applied. Storing the zoom and translations as defaults
            // makes later ZoomLevel changes multiply against this block zoom.
            pageCanvas.ShiftZoomRectsToViewport(pageIndex, rect, zoom, out dXTrans, out dYTrans, 1.0);
            setDefaultZoomAndTrans(zoom, dXTrans, dYTrans);
        }

        private void ResetScrollZoomViewPort(Action actionAtEnd, double animTime)
        {
            // Any negative animTime means "use readLogicAnimTime". Zero or positive values pass
            // through unchanged.
            if (animTime < 0.0)
            {
                animTime = readLogicAnimTime;
            }

            pageCanvas.ResetScrollZoomViewPort(actionAtEnd, animTime);
            // The defaults are reset as soon as the animation starts, not when it ends, so a
            // ZoomLevel change during the zoom-out already scales against 1.0.
            resetDefaultZoomAndTrans();
        }

        #region PreviousPage
        /// <summary>
        /// Executes the Previous Page command
        /// </summary>
        void PreviousPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PreviousPage();
        }

        /// <summary>
        /// Determine if the Previous Page command can be invoked
        /// </summary>
        void PreviousPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Re-evaluated whenever WPF requeries commands. PageCanvas_PartPaginated forces a
            // requery after each repagination.
            e.CanExecute = IsPageBackAllowed;
        }

        public bool IsPageBackAllowed
        {
            get
            {
                // Checks run in order: no canvas → false; any page after the first → true.
                // Otherwise, in normal views, it is true if the scroll viewer can still move left
                // or up. It uses TargetOffset, so a running scroll animation counts by its
                // destination. For example, with ExtentWidth 1200, ViewportWidth 800 and
                // TargetOffset.X 150 on page 0, the result is true.
                if (pageCanvas == null) return false;
                int pageCount = pageCanvas.PageCount;

                if (PageNumber > 0) return true;
                if (!IsReadLogicActive)
                {
                    if (scrollViewer.ExtentWidth > scrollViewer.ViewportWidth)
                    {
                        Point targetOffset = scrollViewer.TargetOffset;
                        if (targetOffset.X > 0) return true;
                    }

                    if (scrollViewer.ExtentHeight > scrollViewer.ViewportHeight)
                    {
                        if (scrollViewer.TargetOffset.Y > 0) return true;
                    }
                }
                else
                {
                    // While a ReadLogic page change with a queued Forward command is in flight,
                    // backward is reported as possible. Otherwise the navigator decides within the
                    // current page.
                    if (_isPageChangeInitiatedByReadLogic && commandToExecuteAfterReadLogicPageChange == BlockNavigateCommand.Forward)
                    {
                        return true;
                    }
                    return blockNavigator.IsPrevNavigationPossibleInPage();
                }
                return false;
            }
        }
        #endregion

        #region NextPage

        /// <summary>
        /// Executes the Next Page command
        /// </summary>
        void NextPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            NextPage();
        }

        /// <summary>
        /// Determine if the Next Page command can be invoked
        /// </summary>
        void NextPage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsPageForwardAllowed;
        }

        public bool IsPageForwardAllowed
        {
            get
            {
                if (pageCanvas == null) return false;
                int pageCount = pageCanvas.PageCount;

                // Mirrors IsPageBackAllowed. For example, with 10 pages and PageNumber 9, it falls
                // through to the scroll checks. With ExtentWidth 1200 and ViewportWidth 800, it is
                // true while TargetOffset.X < 400. With no pages, 0 < -1 fails at once.
                if (PageNumber < pageCount - 1) return true;
                if (!IsReadLogicActive)
                {
                    if (scrollViewer.ExtentWidth > scrollViewer.ViewportWidth)
                    {
                        Point targetOffset = scrollViewer.TargetOffset;
                        if (targetOffset.X < scrollViewer.ExtentWidth - scrollViewer.ViewportWidth) return true;
                    }

                    if (scrollViewer.ExtentHeight > scrollViewer.ViewportHeight)
                    {
                        if (scrollViewer.TargetOffset.Y < scrollViewer.ExtentHeight - scrollViewer.ViewportHeight) return true;
                    }
                }
                else
                {
                    // Mirrors the back check: a queued Backward ReadLogic page change makes
                    // forward report as possible.
                    if (_isPageChangeInitiatedByReadLogic && commandToExecuteAfterReadLogicPageChange == BlockNavigateCommand.Backward)
                    {
                        return true;
                    }
                    return blockNavigator.IsNextNavigationPossibleInPage();
                }
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Prepares the previous page
        /// </summary>
        public void PreviousPage()
        {
            // No longer Speaking    
            if (_pageReader.State == ReadAlongState.Reading)
            {
                // Toggling from Reading pauses the reader and resumes background work in PartCache
                // before the reader is stopped.
                TogglePlayPause();
            }
            _pageReader.StopReading();

            // Outside ReadLogic this is always true, so the page is scrolled or turned. In
            // ReadLogic, a false result means the navigator handled the step. The page it reports
            // is then applied directly when it differs from PageNumber.
            bool changePageWithClick = ProcessReadLogic(false);
            int pageNumber = blockNavigator.GetPageNumber();

            if (changePageWithClick)
            {
                Action actionAtEnd = delegate
                {
                    this.pageCanvas.ClearReadLogicRect();
                    // Goes back one screenful and clamps at 0. For example, in Verso layout with
                    // PageNumber 6 and two visible pages, round(6 − 2) = 4, and
                    // GetVersoPageNumber(4) = 3. The outer Max matters because
                    // GetVersoPageNumber(0) is -1.
                    int prevPageNumber = Math.Max(0, (int)Math.Round(this.PageNumber - this.FullyVisiblePageCount));
                    if (this.ActualPageLayout == PageLayout.Verso)
                    {
                        prevPageNumber = Math.Max(0, GetVersoPageNumber(prevPageNumber));
                    }
                    this.PageNumber = prevPageNumber;
                };
                if (IsReadLogicActive)
                {
                    // The flag and the queued Backward command make PageCanvas_PageChangeCompleted
                    // call PreviousPage again once the new page is shown. The page itself changes
                    // only in actionAtEnd, after the zoom-out animation.
                    _isPageChangeInitiatedByReadLogic = true;
                    commandToExecuteAfterReadLogicPageChange = BlockNavigateCommand.Backward;
                    ResetScrollZoomViewPort(actionAtEnd, -1.0);
                }
                else
                {
                    // The normal views first drop any zoom and panning. They then scroll within
                    // the page, and turn the page only when TryToScroll finds no room left.
                    if (this.ZoomLevel != 1.0)
                    {
                        this.ZoomLevel = 1.0;
                        this.IsPanningInZoom = false;
                    }
                    if (!TryToScroll(false))
                    {
                        actionAtEnd();
                    }
                }
            }
            else if (pageNumber != PageNumber)              // seek to a different page - precedes different page than scrolling to this one...
            {
                // The flag stops PageNumberChanged from resetting the ReadLogic zoom for this
                // navigator-driven seek.
                _isPageChangeInitiatedByReadLogic = true;
                PageNumber = pageNumber;
            }
        }

        /// <summary>
        /// Prepares the next page
        /// </summary>
        public void NextPage()
        {
            // No longer Speaking    
            if (_pageReader.State == ReadAlongState.Reading)
            {
                // Same read-aloud shutdown as in PreviousPage: a Reading state is paused, so
                // PartCache resumes, and then reading stops.
                TogglePlayPause();
            }
            _pageReader.StopReading();

            // Uses the same flow as PreviousPage but steps forward. In ReadLogic a false result
            // means the navigator handled the step, and its page is sought if it differs.
            bool changePageWithClick = ProcessReadLogic(true);
            int pageNumber = blockNavigator.GetPageNumber();

            if (changePageWithClick)
            {
                Action actionAtEnd = delegate
                {
                    this.pageCanvas.ClearReadLogicRect();
                    // Goes forward one screenful, capped at the last page. For example, in Verso
                    // layout with PageNumber 3 and two visible pages, min(5, PageCount − 1) = 5
                    // when there are at least 6 pages, and GetVersoPageNumber(5) = 5.
                    int nextPageNumber = Math.Min((int)Math.Round(this.PageNumber + this.FullyVisiblePageCount), this.pageCanvas.PageCount - 1);
                    if (this.ActualPageLayout == PageLayout.Verso)
                    {
                        nextPageNumber = GetVersoPageNumber(nextPageNumber);
                    }
                    this.PageNumber = nextPageNumber;
                };

                if (IsReadLogicActive)
                {
                    _isPageChangeInitiatedByReadLogic = true;
                    // Queues Forward, so that after the zoom-out and page change
                    // PageCanvas_PageChangeCompleted calls NextPage again to reach the first block
                    // of the new page.
                    commandToExecuteAfterReadLogicPageChange = BlockNavigateCommand.Forward;
                    ResetScrollZoomViewPort(actionAtEnd, -1.0);
                }
                else
                {
                    if (this.ZoomLevel != 1.0)
                    {
                        this.ZoomLevel = 1.0;
                        this.IsPanningInZoom = false;
                    }
                    // When TryToScroll fails it has also preset the offset to the top-left, so the
                    // next page appears from its start.
                    if (!TryToScroll(true))
                    {
                        actionAtEnd();
                    }
                }
            }
            else if (pageNumber != PageNumber)              // seek to a different page
            {
                // Marks this seek as ReadLogic-driven, so PageNumberChanged does not reset the
                // zoom.
                _isPageChangeInitiatedByReadLogic = true;
                PageNumber = pageNumber;
            }

        }

        #region TogglePlayPause
        /// <summary>
        /// Determines if the TogglePlayPause command can be executed
        /// </summary>
        void CanTogglePlayPause(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is disabled while unloaded (no reader), when the reader cannot read
            // aloud, and until the part cache has first reported Idle.
            e.CanExecute = _pageReader != null && _pageReader.CanReadAloud && _bAudioPlaybackOk;
        }

        /// <summary>
        /// Executes the TogglePlayPause command
        /// </summary>
        void TogglePlayPause(object sender, ExecutedRoutedEventArgs args)
        {
            // In ReadLogic the view returns to Original first. The flag makes the reset callback in
            // PageViewPropertyChanged toggle playback once the zoom-out has finished.
            if (IsReadLogicActive)
            {
                _playTogglePauseAudioOnLayoutChange = true;
                PageView = PageViewType.Original;
            }
            else
            {
                // Outside ReadLogic, playback toggles immediately.
                TogglePlayPause();
            }
        }

        /// <summary>
        /// Starts or pauses reading depending on the state
        /// </summary>
        public void TogglePlayPause()
        {
            // Starts, resumes, pauses or just releases the part cache, depending on the reader
            // state. Without a document source it does nothing.
            if (DocumentSource == null)
            {
                return;
            }

            // When the reader has no audio and the document rights disable text-to-speech, an
            // alert is shown and nothing else happens. The exception is accessible mode with a
            // detected screen reader.
            if (!_pageReader.SupportsAudio && DocumentSource.DocumentAccess.Rights.IsTextToSpeechEnabled == false)
            {
                if (!(UserSettings.Instance.EnableAccessibleMode 
                    && TORVALIX.Core.Accessibility.ScreenReaderDetector.Instance.IsScreenReaderAvailable()))
                {
                    MessageDialog.Alert(LocalizationHelper.GetLocalizedStringResource("reading_view_no_tts"));
                    return;
                }
            }

            // Either the reader can read aloud, or accessible mode with a screen reader lets the
            // state switch proceed anyway.
            if (_pageReader.CanReadAloud || (UserSettings.Instance.EnableAccessibleMode 
                && TORVALIX.Core.Accessibility.ScreenReaderDetector.Instance.IsScreenReaderAvailable()))
            {
                // For Ready and Paused, background processing in PartCache is paused first. The
                // calling thread then blocks, with no timeout, until the event handed to
                // PauseBackgroundProcessing is signalled.
                AutoResetEvent bgEvent = new AutoResetEvent(false);
                switch (_pageReader.State)
                {
                    case ReadAlongState.Ready:
                        PartCache.PauseBackgroundProcessing(bgEvent);
                        bgEvent.WaitOne();
                        this.ClearTextSelection();
                        // Reading starts from CurrentPosition. Only a valid returned position
                        // replaces it, and that replacement moves PageNumber through
                        // CurrentPositionChanged.
                        TextPosition currentposition = _pageReader.ReadFromPosition(CurrentPosition);
                        if (currentposition.IsValid)
                        {
                            CurrentPosition = currentposition;
                        }
                        break;

                    case ReadAlongState.Paused:
                        PartCache.PauseBackgroundProcessing(bgEvent);
                        bgEvent.WaitOne();
                        this.ClearTextSelection();
                        _pageReader.Resume();
                        break;

                    case ReadAlongState.Reading:
                        // Pausing hands the part cache its background work back. NotReady only
                        // resumes the cache.
                        _pageReader.Pause();
                        PartCache.ResumeBackgroundProcessing();
                        break;

                    case ReadAlongState.NotReady:
                        PartCache.ResumeBackgroundProcessing();
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Clears any text selection
        /// </summary>
        private void ClearTextSelection()
        {
            // Publishes an InvalidateHighlightMessage carrying an AnnotationInfo coloured white.
            // TogglePlayPause sends it before starting or resuming reading.
            AnnotationInfo annotationInfo = new AnnotationInfo();
            annotationInfo.Color = Colors.White;
            InvalidateHighlightMessage message = new InvalidateHighlightMessage(annotationInfo);
            this._eventAggregator.Publish(message);
        }

        /// <summary>
        /// Gets the recto page number for the given page
        /// </summary>
        /// <param name="pageNumber">The page number</param>
        /// <returns>The recto page number that the argument belongs to</returns>
        private static int GetRectoPageNumber(int pageNumber)
        {
            // Rounds up to the next even page by adding 1 and clearing the low bit: 0→0, 1→2, 2→2,
            // 3→4.
            return ((pageNumber + 1) & ~0x1);
        }

        /// <summary>
        /// Gets the verso page number for the given page
        /// </summary>
        /// <param name="pageNumber">The page number</param>
        /// <returns>The verso page number that the argument belongs to</returns>
        private static int GetVersoPageNumber(int pageNumber)
        {
            // Subtracts one from the recto number, giving the odd left-hand page: 0→-1, 1→1, 2→1,
            // 3→3, 4→3. Callers clamp the result when 0 is possible.
            return (GetRectoPageNumber(pageNumber) - 1);
        }

        private bool TryToScroll(bool movingForward)
        {
            // Tries horizontal scrolling first and vertical only if horizontal did not move.
            // Returns whether it scrolled. The page-turn code in PreviousPage and NextPage runs
            // only on false.
            bool success = false;

            double extentwidth = scrollViewer.ExtentWidth;
            double viewportwidth = scrollViewer.ViewportWidth;
            if (extentwidth > viewportwidth)
            {
                double offset = scrollViewer.TargetOffset.X;
                // Each step is one viewport minus 50, clamped to the scrollable range. For
                // example, with ExtentHeight 2000, ViewportHeight 800 and offset 1000 going
                // forward, the new offset is min(1000 + 750, 1200) = 1200.
                double length = viewportwidth - 50;              // approx a line of text scroll
                if (movingForward && offset < (extentwidth - viewportwidth))
                {
                    ScrollToHorizontalOffset(Math.Min(offset + length, extentwidth - viewportwidth));
                    success = true;
                }
                else if (!movingForward && offset > 0)
                {
                    ScrollToHorizontalOffset(Math.Max(0, offset - length));
                    success = true;
                }
            }

            double extentheight = scrollViewer.ExtentHeight;
            double viewportheight = scrollViewer.ViewportHeight;
            if (!success && extentheight > viewportheight)
            {
                double offset = scrollViewer.TargetOffset.Y;
                double length = viewportheight - 50;              // approx a line of text scroll
                if (movingForward && offset < (extentheight - viewportheight))
                {
                    ScrollToVerticalOffset(Math.Min(offset + length, extentheight - viewportheight));
                    success = true;
                }
                else if (!movingForward && offset > 0)
                {
                    ScrollToVerticalOffset(Math.Max(0, offset - length));
                    success = true;
                }
            }

            // With no room left in either direction, the target offset is preset for the page
            // about to be shown. Going forward it moves to the top-left; going back it moves to
            // the bottom-right end, so the previous page shows from its end.
            if (!success)
            {
                scrollViewer.TargetOffset = new Point(
                    movingForward ? 0.0 : extentwidth - viewportwidth,
                    movingForward ? 0.0 : extentheight - viewportheight);
            }

            return success;
        }

        private bool ProcessReadLogic(bool movingForward)
        {
            // Outside ReadLogic this returns true with no side effects. Inside ReadLogic it steps
            // the navigator and returns its result. A ReadLogicMessage with HasPositionChanged is
            // published after every step, whatever the result.
            bool scrolled = true;
            // cancel any read logic operation in progress and shift up one until necessary
            if (IsReadLogicActive)
            {
                BlockNavigateCommand action = BlockNavigateCommand.Forward;
                if (!movingForward)
                {
                    action = BlockNavigateCommand.Backward;
                }

                scrolled = this.blockNavigator.Navigate(action);

                ReadLogicMessage message = new ReadLogicMessage();
                message.HasPositionChanged = true;
                IEventAggregator aggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                aggregator.Publish(message);
            }
            return scrolled;
        }

        private void ScrollToHorizontalOffset(double offset)
        {
            // Both helpers change one axis of TargetOffset and keep the other axis as it is.
            this.scrollViewer.TargetOffset = new Point(offset, this.scrollViewer.TargetOffset.Y);
        }

        private void ScrollToVerticalOffset(double offset)
        {
            this.scrollViewer.TargetOffset = new Point(this.scrollViewer.TargetOffset.X, offset);
        }

        private void OnReadAlongStateChanged(object sender, ReadAlongStateChangedEventArgs args)
        {
            // Keeps the read-only ReadAlongState property in step with the reader for bindings.
            ReadAlongState = args.State;
        }

        public override void OnApplyTemplate()
        {
            // Handlers are detached from any previous canvas before the parts are looked up again,
            // so a re-templated control does not keep receiving events from an old canvas.
            if (pageCanvas != null)
            {
                pageCanvas.PartPaginated -= PageCanvas_PartPaginated;
                pageCanvas.PageChangeCompleted -= PageCanvas_PageChangeCompleted;
            }

            base.OnApplyTemplate();

            // The parts are found by name with "as", so a missing part or one of a different type
            // leaves the field null.
            this.scrollViewer = Template.FindName("PART_ScrollViewer", this) as AnimatableScrollViewer;
            this.pageCanvas = Template.FindName("PART_PageCanvas", this) as PageCanvas;

            if (pageCanvas != null)
            {
                UpdatePageCanvasTransition();
                pageCanvas.PartPaginated += PageCanvas_PartPaginated;
                pageCanvas.PageChangeCompleted += PageCanvas_PageChangeCompleted;

                // ActualPageLayout and FullyVisiblePageCount follow the canvas through one-way
                // bindings. Assigning either property locally afterwards would replace its
                // binding.
                Binding larb = new Binding
                {
                    Source = pageCanvas,
                    Path = new PropertyPath(PageCanvasBase.ActualPageLayoutProperty),
                    Mode = BindingMode.OneWay
                };
                SetBinding(ActualPageLayoutProperty, larb);

                larb = new Binding
                {
                    Source = pageCanvas,
                    Path = new PropertyPath(PageCanvasBase.FullyVisiblePageCountProperty),
                    Mode = BindingMode.OneWay
                };
                SetBinding(FullyVisiblePageCountProperty, larb);
            }
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Focus given to the viewer is passed on to the canvas.
            if (pageCanvas != null)
            {
                pageCanvas.Focus();
            }
        }

        private void UpdatePageCanvasTransition()
        {
            if (pageCanvas != null)
            {
                // Any value other than Curl or Flip gets a Sweep transition. Each call builds a
                // new transition object for the current canvas.
                switch (PageTransition)
                {
                    case PageTransition.Curl:
                        pageCanvas.Transition = new CurlTransition(pageCanvas);
                        break;
                    case PageTransition.Flip:
                        pageCanvas.Transition = new FlipTransition(pageCanvas);
                        break;
                    default:
                        pageCanvas.Transition = new SweepTransition(pageCanvas);
                        break;
                }
            }
        }

        private void PageCanvas_PartPaginated(object sender, PartPaginatedEventArgs e)
        {
            // After a repagination, the text at CurrentPosition may sit on another page, so the
            // page number is derived again. The command requery then refreshes the enabled state
            // of Previous/Next.
            SetPageNumberFromPosition(CurrentPosition);
            CommandManager.InvalidateRequerySuggested();
        }

        private void PageCanvas_PageChangeCompleted(object sender, EventArgs e)
        {
            // Completes a two-stage ReadLogic page turn. The queued direction is replayed through
            // NextPage or PreviousPage, which now steps the navigator on the new page.
            if (IsReadLogicActive)
            {
                switch (commandToExecuteAfterReadLogicPageChange)
                {
                    case BlockNavigateCommand.Forward:
                        NextPage();
                        break;
                    case BlockNavigateCommand.Backward:
                        PreviousPage();
                        break;
                }
            }

            // The queued command is cleared after the replay returns and before
            // PageChangeCompleted is raised.
            commandToExecuteAfterReadLogicPageChange = BlockNavigateCommand.Stay;
            EventHandler handler = PageChangeCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private bool InTheMargin(Point pt)
        {
            // A point counts as "in the margin" when it lies in the outer 10% of the viewport on
            // any side. For example, with a 1000×800 viewport, that is x < 100, x > 900, y < 80 or
            // y > 720.
            double width = scrollViewer.ViewportWidth;
            double height = scrollViewer.ViewportHeight;
            double widthseg = width * 0.1;
            double reversewidthseg = width * 0.9;
            double heightseg = height * 0.1;
            double reverseheightseg = height * 0.9;

            if (pt.X < widthseg) return true;
            if (pt.X > reversewidthseg) return true;
            if (pt.Y < heightseg) return true;
            if (pt.Y > reverseheightseg) return true;
 
            return false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs args)
        {
            if (IsPanningInZoom)
            {
                ptMouseStart = args.GetPosition(this);
             }
            else if (isPageTransitioning)
            {
                OnMouseUp(args);
            }
            else if (DocumentSource != null)
            {
                // A mouse drag starts only when pages have a width and the press lands in the
                // margin band.
                if (pageCanvas.ScaledPageSize.Width > 0)
                {
                    if (InTheMargin(args.GetPosition(this)))
                    {
                        ptMouseStart = args.GetPosition(this);
                        initialScrollOffset = scrollViewer.HorizontalOffset;
                        maximumScrollOffset = scrollViewer.ExtentWidth - scrollViewer.ViewportWidth;
                        // Snapping the animated page number means a press during a running
                        // transition starts from a whole page.
                        initialPageNumber = pageCanvas.SnapToNearestPage(pageCanvas.AnimatedPageNumber);

                        // The allowed directions are snapshot at the press and used unchanged for
                        // the whole drag.
                        isPageForwardAllowed = IsPageForwardAllowed;
                        isPageBackAllowed = IsPageBackAllowed;

                        // Horizontal scrolling takes part only when the scroll range exceeds the
                        // two page margins. For example, with max offset 300 and margins 40/40: at
                        // offset 10 forward scrolling is possible, and at offset 280 back
                        // scrolling is possible.
                        bool scrollable = maximumScrollOffset > pageCanvas.PageMargin.Left + pageCanvas.PageMargin.Right;
                        isForwardScrollPossible = scrollable && initialScrollOffset < pageCanvas.PageMargin.Left;
                        isBackScrollPossible = scrollable && initialScrollOffset > maximumScrollOffset - pageCanvas.PageMargin.Right;

                        isPageTransitioning = true;
                        // Capturing the mouse makes move and up events arrive even when the
                        // pointer leaves the control.
                        CaptureMouse();
                        args.Handled = true;
                    }
                }
            }

            base.OnMouseLeftButtonDown(args);
        }

        protected override void OnMouseMove(MouseEventArgs args)
        {
            if (isPageTransitioning)
            {
                Point ptMouseCurrent = args.GetPosition(this);
                // Dragging left gives a positive delta. The ratio is the drag as a share of the
                // scaled page width, clamped to [-1, 1].
                double delta = ptMouseStart.X - ptMouseCurrent.X;
                double ratio = Math.Max(-1, Math.Min(1, delta / pageCanvas.ScaledPageSize.Width));

                if (isPageForwardAllowed && ratio > 0)
                {
                    if (isForwardScrollPossible)
                    {
                        // Within the page, the offset follows the finger directly, capped at the
                        // maximum offset. Zero-duration animations apply the value at once.
                        double x = Math.Min(maximumScrollOffset, initialScrollOffset + delta);
                        scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                            new Point(x, scrollViewer.VerticalOffset), new Duration(TimeSpan.Zero)));
                    }
                    else
                    {
                        // Otherwise the page number follows the drag fractionally. For example,
                        // initial page 4, ratio 0.25 and two visible pages give 4.5.
                        double targetPageNumber = initialPageNumber + ratio * FullyVisiblePageCount;
                        pageCanvas.BeginAnimation(PageCanvasBase.AnimatedPageNumberProperty, new DoubleAnimation(
                            targetPageNumber, new Duration(TimeSpan.Zero)));

                        if (isBackScrollPossible)
                        {
                            // The offset also slides from its initial value toward 0 as the ratio
                            // grows. For example, initial offset 280 at ratio 0.5 gives 140.
                            targetPageNumber = (1 - ratio) * initialScrollOffset;
                            scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                                new Point(targetPageNumber, scrollViewer.VerticalOffset), new Duration(TimeSpan.Zero)));
                        }
                    }
                }
                else if (isPageBackAllowed && ratio < 0)
                {
                    // Dragging right scrolls back only while the drag stays under 15% of the page
                    // width, which is 90 px on a 600 px page. Beyond that, the page itself moves.
                    if (isBackScrollPossible && ratio > -0.15)
                    {
                        double x = Math.Max(0, initialScrollOffset + delta);
                        scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                            new Point(x, scrollViewer.VerticalOffset), new Duration(TimeSpan.Zero)));
                    }
                    else
                    {
                        double targetPageNumber = initialPageNumber + ratio * FullyVisiblePageCount;
                        pageCanvas.BeginAnimation(PageCanvasBase.AnimatedPageNumberProperty, new DoubleAnimation(
                            targetPageNumber, new Duration(TimeSpan.Zero)));

                        if (isForwardScrollPossible)
                        {
                            // The offset slides from its initial value toward the maximum. For
                            // example, at ratio -0.5 with initial 280 and max 300, it is 140 + 150
                            // = 290.
                            targetPageNumber = (1 + ratio) * initialScrollOffset - ratio * maximumScrollOffset;
                            scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                                new Point(targetPageNumber, scrollViewer.VerticalOffset), new Duration(TimeSpan.Zero)));
                        }
                    }
                }
            }

            base.OnMouseMove(args);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs args)
        {
            if (isPageTransitioning)
            {
                Point ptMouseCurrent = args.GetPosition(this);
                double delta = ptMouseStart.X - ptMouseCurrent.X;
                // Unlike the move handler, the ratio is not clamped here. Half a page width is the
                // threshold in either direction.
                double ratio = delta / pageCanvas.ScaledPageSize.Width;

                if (isPageForwardAllowed && ratio > 0.5)
                {
                    if (isForwardScrollPossible)
                    {
                        // A forward drag inside a scrollable page finishes the scroll to its end
                        // over scrollAnimationDuration.
                        scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                            new Point(maximumScrollOffset, scrollViewer.VerticalOffset), scrollAnimationDuration));
                    }
                    else
                    {
                        // Otherwise PageNumber moves one screenful, snapped by the canvas. For
                        // example, initial page 4 with two visible pages gives
                        // SnapToNearestPage(6).
                        PageNumber = pageCanvas.SnapToNearestPage(initialPageNumber + FullyVisiblePageCount);
                        if (isBackScrollPossible)
                        {
                            scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                                new Point(0, scrollViewer.VerticalOffset), scrollAnimationDuration));
                        }
                    }
                }
                else if (isPageBackAllowed && ratio < -0.5)
                {
                    if (isBackScrollPossible)
                    {
                        scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                            new Point(0, scrollViewer.VerticalOffset), scrollAnimationDuration));
                    }
                    else
                    {
                        PageNumber = pageCanvas.SnapToNearestPage(initialPageNumber - FullyVisiblePageCount);
                        if (isForwardScrollPossible)
                        {
                            scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                                new Point(maximumScrollOffset, scrollViewer.VerticalOffset), scrollAnimationDuration));
                        }
                    }
                }
                else
                {
                    // A drag below the threshold animates back to the starting page and, when
                    // scrolling was involved, to the starting offset.
                    pageCanvas.BeginAnimation(PageCanvasBase.AnimatedPageNumberProperty, new DoubleAnimation(
                        pageCanvas.SnapToNearestPage(initialPageNumber), scrollAnimationDuration));

                    if (isForwardScrollPossible || isBackScrollPossible)
                    {
                        scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                            new Point(initialScrollOffset, scrollViewer.VerticalOffset), scrollAnimationDuration));
                    }
                }

                // The gesture ends and mouse capture is released whatever branch ran above.
                isPageTransitioning = false;
                ReleaseMouseCapture();
                args.Handled = true;
            }

            base.OnMouseLeftButtonUp(args);
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            // Touch is ignored for paging while text selection mode is on. Any touch first stops
            // read-aloud.
            if (!IsInTextSelectionMode)
            {
                // No longer Speaking    
                if (_pageReader.State == ReadAlongState.Reading)
                {
                    TogglePlayPause();
                }

                _pageReader.StopReading();
                if (IsPanningInZoom)
                {
                    ptMouseStart = e.GetTouchPoint(this).Position;
                }
                else if (isPageTransitioning)
                {
                    OnTouchUp(e);
                }
                else if (DocumentSource != null)
                {
                    // Unlike the mouse, a touch anywhere starts a page drag, with no margin test.
                    // The same snapshot of offsets, page and allowed directions is taken.
                    if (pageCanvas.ScaledPageSize.Width > 0)
                    {
                        ptMouseStart = e.GetTouchPoint(this).Position;
                        initialScrollOffset = scrollViewer.HorizontalOffset;
                        maximumScrollOffset = scrollViewer.ExtentWidth - scrollViewer.ViewportWidth;
                        initialPageNumber = pageCanvas.SnapToNearestPage(pageCanvas.AnimatedPageNumber);

                        isPageForwardAllowed = IsPageForwardAllowed;
                        isPageBackAllowed = IsPageBackAllowed;

                        bool scrollable = maximumScrollOffset > pageCanvas.PageMargin.Left + pageCanvas.PageMargin.Right;
                        isForwardScrollPossible = scrollable && initialScrollOffset < pageCanvas.PageMargin.Left;
                        isBackScrollPossible = scrollable && initialScrollOffset > maximumScrollOffset - pageCanvas.PageMargin.Right;

                        isPageTransitioning = true;
                        // Each touch device is captured separately.
                        CaptureTouch(e.TouchDevice);
                        e.Handled = true;
                    }
                }
            }

            base.OnTouchDown(e);
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            if (!IsInTextSelectionMode)
            {
                if (IsPanningInZoom)
                {
                    Point currentPoint = e.GetTouchPoint(this).Position;
                    var deltaX = currentPoint.X - ptMouseStart.X;
                    var deltaY = currentPoint.Y - ptMouseStart.Y;
                    Action actionAtEnd = null;
                    // Panning moves the canvas only once the finger has moved more than 5 px
                    // (squared distance over 25). The anchor then moves to the finger, so deltas
                    // are incremental. For example, a move of (3,4) gives 25 and is ignored, while
                    // (4,4) gives 32 and pans by (4,4).
                    if ((deltaX * deltaX + deltaY * deltaY) > 25)
                    {
                        ptMouseStart = currentPoint;
                        pageCanvas.PanCanvas(deltaX, deltaY, actionAtEnd);
                    }
                }
                else if (isPageTransitioning)
                {
                    Point ptMouseCurrent = e.GetTouchPoint(this).Position;
                    double delta = ptMouseStart.X - ptMouseCurrent.X;
                    double ratio = Math.Max(-1, Math.Min(1, delta / pageCanvas.ScaledPageSize.Width));

                    if (isPageForwardAllowed && ratio > 0)
                    {
                        if (isForwardScrollPossible)
                        {
                            double x = Math.Min(maximumScrollOffset, initialScrollOffset + delta);
                            scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                                new Point(x, scrollViewer.VerticalOffset), new Duration(TimeSpan.Zero)));
                        }
                        else
                        {
                            double targetPageNumber = initialPageNumber + ratio * FullyVisiblePageCount;
                            pageCanvas.BeginAnimation(PageCanvasBase.AnimatedPageNumberProperty, new DoubleAnimation(
                                targetPageNumber, new Duration(TimeSpan.Zero)));

                            if (isBackScrollPossible)
                            {
                                targetPageNumber = (1 - ratio) * initialScrollOffset;
                                scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                                    new Point(targetPageNumber, scrollViewer.VerticalOffset), new Duration(TimeSpan.Zero)));
                            }
                        }
                    }
                    else if (isPageBackAllowed && ratio < 0)
                    {
                        // Unlike the mouse handler, there is no -0.15 limit here, so back
                        // scrolling continues for the whole rightward drag.
                        if (isBackScrollPossible)
                        {
                            double x = Math.Max(0, initialScrollOffset + delta);
                            scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                                new Point(x, scrollViewer.VerticalOffset), new Duration(TimeSpan.Zero)));
                        }
                        else
                        {
                            double targetPageNumber = initialPageNumber + ratio * FullyVisiblePageCount;
                            pageCanvas.BeginAnimation(PageCanvasBase.AnimatedPageNumberProperty, new DoubleAnimation(
                                targetPageNumber, new Duration(TimeSpan.Zero)));

                            if (isForwardScrollPossible)
                            {
                                targetPageNumber = (1 + ratio) * initialScrollOffset - ratio * maximumScrollOffset;
                                scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                                    new Point(targetPageNumber, scrollViewer.VerticalOffset), new Duration(TimeSpan.Zero)));
                            }
                        }
                    }
                }
            }

            base.OnTouchMove(e);
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            // The release thresholds are lower than for the mouse: 30% of a page width forward and
            // 35% back.
            if (!IsInTextSelectionMode && !IsPanningInZoom && isPageTransitioning)
            {
                Point ptMouseCurrent = e.GetTouchPoint(this).Position;
                double delta = ptMouseStart.X - ptMouseCurrent.X;
                double ratio = delta / pageCanvas.ScaledPageSize.Width;

                if (isPageForwardAllowed && ratio > .3)
                {
                    if (isForwardScrollPossible)
                    {
                        scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                            new Point(maximumScrollOffset, scrollViewer.VerticalOffset), scrollAnimationDuration));
                    }
                    else
                    {
                        PageNumber = pageCanvas.SnapToNearestPage(initialPageNumber + FullyVisiblePageCount);
                        if (isBackScrollPossible)
                        {
                            scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                                new Point(0, scrollViewer.VerticalOffset), scrollAnimationDuration));
                        }
                    }
                }
                else if (isPageBackAllowed && ratio < -0.35)
                {
                    if (isBackScrollPossible)
                    {
                        scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                            new Point(0, scrollViewer.VerticalOffset), scrollAnimationDuration));
                    }
                    else
                    {
                        PageNumber = pageCanvas.SnapToNearestPage(initialPageNumber - FullyVisiblePageCount);
                        if (isForwardScrollPossible)
                        {
                            scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                                new Point(maximumScrollOffset, scrollViewer.VerticalOffset), scrollAnimationDuration));
                        }
                    }
                }
                else if (IsPageBackAllowed && ptMouseCurrent.X < 70.0)
                {
                    PageNumber = pageCanvas.SnapToNearestPage(initialPageNumber - FullyVisiblePageCount);
                }
                else if (IsPageForwardAllowed && ptMouseCurrent.X > pageCanvas.ActualWidth - 70.0)
                {
                    PageNumber = pageCanvas.SnapToNearestPage(initialPageNumber + FullyVisiblePageCount);
                }
                else
                {
                    pageCanvas.BeginAnimation(PageCanvasBase.AnimatedPageNumberProperty, new DoubleAnimation(
                        pageCanvas.SnapToNearestPage(initialPageNumber), scrollAnimationDuration));

                    if (isForwardScrollPossible || isBackScrollPossible)
                    {
                        scrollViewer.BeginAnimation(AnimatableScrollViewer.OffsetProperty, new PointAnimation(
                            new Point(initialScrollOffset, scrollViewer.VerticalOffset), scrollAnimationDuration));
                    }
                }

                isPageTransitioning = false;
                ReleaseTouchCapture(e.TouchDevice);
                e.Handled = true;
            }

            // The base handler runs only for a real up action. When OnTouchDown forwards a down
            // event here to finish an earlier drag, the base up handling is skipped.
            if (e.GetTouchPoint(this).Action == TouchAction.Up)
            {
                base.OnTouchUp(e);
            }
        }

        #region Details page callback and stuff
        public void HandleEvent(DocumentStructureReadyMessage documentStructureReadyMessage)
        {
            // The structure enables the ReadLogic checks and the page/position mapping. The page
            // is derived again from the current position, and focus moves on to the canvas if the
            // viewer holds it.
            _documentStructure = documentStructureReadyMessage.DocumentStructure;
            SetPageNumberFromPosition(CurrentPosition);
            if (IsFocused && pageCanvas != null)
            {
                pageCanvas.Focus();
            }
        }

        public void HandleEvent(PartCacheLoadingStatus partCacheLoadingStatus)
        {
            // Idle (the cache has paginated and rendered what it needs) allows playback; any other
            // status leaves the flag as it is.
            if (partCacheLoadingStatus.status == PartCacheLoadingStatus.PartCacheActions.Idle)
            {
                _bAudioPlaybackOk = true;
            }
        }
        #endregion

        #region Position and PageNumber

        private void CurrentPositionChanged(TextPosition newPosition)
        {
            // Every new position moves PageNumber to the page that contains it.
            SetPageNumberFromPosition(newPosition);
        }

        private void SetPageNumberFromPosition(TextPosition newPosition)
        {
            // Without a structure, or when the position maps to no page, nothing changes.
            if (_documentStructure != null)
            {
                int? pageIndex = DocumentStructureHelper.GetPageIndex(_documentStructure, newPosition);
                if (pageIndex.HasValue)
                {
                    // The flag stops PageNumberChanged from overwriting CurrentPosition with the
                    // page's first position. For example, a position in the middle of page 7 sets
                    // PageNumber to 7 and keeps that position. If PageNumber already holds the
                    // value, no change callback fires.
                    _isSettingPageNumberFromPosition = true;
                    PageNumber = pageIndex.Value;
                    _isSettingPageNumberFromPosition = false;
                }
            }
        }

        private void PageNumberChanged(double newPageNumber)
        {
            // Fractional values, such as those during animation, are rounded to a page index with
            // Math.Round, which rounds half to even: 6.5 gives 6.
            int pageIndex = (int)Math.Round(newPageNumber);

            // need to clear the read logic rect if it's on-screen
            // check for the new page not being current being outside of the transition time in a single layout... otherwise wait for page change to finish
            if (pageIndex != this.PageNumber)
            {
                if (this.IsReadLogicActive)
                {
                    if (!_isPageChangeInitiatedByReadLogic)
                    {
                        pageCanvas.ClearReadLogicRect();
                        Action actionNormal = null;
                        pageCanvas.ResetScrollZoomViewPort(actionNormal, 0.000005);
                    }
                }
            }
            // Cleared on every page change, so the ReadLogic marker covers exactly one change.
            _isPageChangeInitiatedByReadLogic = false;
             
            // A page reached by navigation sets CurrentPosition to its first position. A page
            // derived from a position leaves the position alone.
            if (!_isSettingPageNumberFromPosition && _documentStructure != null)
            {
                TextPosition position = DocumentStructureHelper.GetFirstPositionOnPage(_documentStructure, pageIndex);
                // In spread layout a page with no text falls back to its partner: an odd page
                // tries the next page, and an even page above 0 tries the previous one. An invalid
                // result leaves CurrentPosition unchanged.
                if (this.ActualPageLayout == PageLayout.Verso && position.IsInvalid)
                {
                    if (pageIndex % 2 != 0)
                    {
                        position = DocumentStructureHelper.GetFirstPositionOnPage(_documentStructure, pageIndex + 1);
                    }
                    else if (pageIndex > 0)
                    {
                        position = DocumentStructureHelper.GetFirstPositionOnPage(_documentStructure, pageIndex - 1);
                    }
                }
                if (position.IsValid)
                {
                    CurrentPosition = position;
                }
            }
        }
        #endregion

        /// <summary>
        /// Handle a BookActionMessage
        /// </summary>
        /// <param name="publishedEvent">The event that was published</param>
        public void HandleEvent(BookActionMessage publishedEvent)
        {
            // Like CanTogglePlayPause, it waits for the part cache's first Idle: pausing the cache
            // while it loads could leave the next Play waiting on it for ever.
            if (publishedEvent.Action == BookActions.ToggleAudio && _bAudioPlaybackOk)
            {
                TogglePlayPause();
            }
        }

        /// <summary>
        /// Handle a ViewChangeMessage
        /// </summary>
        /// <param name="viewChangeMessage">The event that was published</param>
        public void HandleEvent(ViewChangeMessage viewChangeMessage)
        {
            // Any view change while ReadLogic is active returns to Original, which starts the
            // zoom-out in PageViewPropertyChanged. ToggleGuidedZoom enters ReadLogic only when it
            // is available. Any other action resets zoom to 1.0 and stops panning.
            if (IsReadLogicActive)
            {
                PageView = PageViewType.Original;
            }
            else if (viewChangeMessage.ViewChangeAction == ViewChangeAction.ToggleGuidedZoom)
            {
                if (IsReadLogicAvailable)
                {
                    // clear any audio timer, as we will be doing logical highlighting in view
                    if (_pageReader.CanReadAloud && _pageReader.State == ReadAlongState.Reading)
                    {
                        // Reading is paused before ReadLogic starts.
                        _pageReader.Pause();
                    }
                    // The tap point and page are kept for BlockNavigator.Initialize, which
                    // PageViewPropertyChanged calls when the PageView change below takes effect.
                    _selectedPointForReadLogic = viewChangeMessage.PositionWithinPage;
                    _selectedPageForReadLogic = viewChangeMessage.PageNumber;
                    PageView = PageViewType.ReadLogic;
                }
            }
            else if (this.ZoomLevel != 1.0)
            {
                this.ZoomLevel = 1.0;
                this.IsPanningInZoom = false;
            }
        }
    }
    #endregion

}
