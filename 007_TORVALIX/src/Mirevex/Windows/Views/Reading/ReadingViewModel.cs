/*
 * Drives the book reading screen. It opens a library book on a background worker and restores the
 * book's saved position, color scheme, font size and page layout. It then keeps page numbers,
 * bookmarks, the selection context menu and the on-screen controls in step with the document. Most
 * inbound work arrives as event-aggregator messages handled by the HandleEvent overloads, which
 * react to pagination progress, navigation requests, selections and errors, while bound properties
 * write the user's choices back into the per-document settings. Which controls are visible is
 * tracked as one value over screen zones; mouse position, taps and a two-second timer change it,
 * and nothing changes it while a popup is open. The lifecycle runs Load, Initialize, a one-time
 * Reveal state that starts opening, and Release, which disposes the document and undoes the
 * constructor's subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Specialized;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Mirevex.Windows.Views.Reading.Controls;
using TORVALIX.Mirevex.Windows.Views.Reading.Viewer;
using TORVALIX.Configuration;
using TORVALIX.Data;
using TORVALIX.Data.Documents;
using TORVALIX.Data.Documents.Access;
using TORVALIX.Data.Documents.Rendering;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Diagnostics;
using TORVALIX.Error;
using TORVALIX.Globalization;
using TORVALIX.Messaging;
using TORVALIX.Net;
using TORVALIX.Security;
using TORVALIX.Windows;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows.Views;
using TORVALIX.Windows.Views.Reading;
using Point = System.Windows.Point;
using Microsoft.Practices.ServiceLocation;
using TORVALIX.Navigation;
using TORVALIX.Mirevex.Windows.Views.Store;


namespace TORVALIX.Mirevex.Windows.Views.Reading
{
  using Application = System.Windows.Application;

  /// <summary>
  /// Implements one event sink per message type. Each HandleEvent overload runs when the shared
  /// aggregator publishes that type. A message type added to this list also needs a Subscribe in
  /// the constructor and an Unsubscribe in Release, or it is either never delivered or left
  /// subscribed after the view is released.
  /// </summary>
  public class ReadingViewModel : TORVALIX.Windows.Views.Reading.ReadingViewModel,
      TORVALIX.Messaging.IEventSink<GoToAnchorMessage>,
      TORVALIX.Messaging.IEventSink<GoToPositionMessage>,
      TORVALIX.Messaging.IEventSink<SideBarChangedMessage>,
      TORVALIX.Messaging.IEventSink<SelectionChangedMessage>,
      TORVALIX.Messaging.IEventSink<SelectionCompletedMessage>,
      TORVALIX.Messaging.IEventSink<DocumentStructureReadyMessage>,
      TORVALIX.Messaging.IEventSink<PaginationInvalidatedMessage>,
      TORVALIX.Messaging.IEventSink<PaginationStartedMessage>,
      TORVALIX.Messaging.IEventSink<PartPaginatedMessage>,
      TORVALIX.Messaging.IEventSink<PartCacheOpenFailedMessage>,
      TORVALIX.Messaging.IEventSink<PartCacheErrorMessage>,
      TORVALIX.Messaging.IEventSink<InitialRenderingCompletedMessage>,
      TORVALIX.Messaging.IEventSink<ReadLogicMessage>,
      TORVALIX.Messaging.IEventSink<PlayMediaMessage>,
      TORVALIX.Messaging.IEventSink<ViewChangeMessage>,
      TORVALIX.Messaging.IEventSink<FocusMessage>
    {
        #region Constants
        /// <summary>
        /// Sets the default page layout type for Xaml.  It does not configure any of the UI.
        /// </summary>
        private const PageLayout _defaultPageLayout = PageLayout.SinglePage;

        /// <summary>
        /// Sets the default size constraint type for Xaml.  It does not configure any of the UI.
        /// </summary>
        private const SizeConstraint _defaultSizeConstraint = SizeConstraint.FitWidthAndHeight;

        // Representative of the vertical height of the ReadingControl or any other relevant
        // overlays that may be stacked on top of the bottom of the Library.  When the mouse cursor
        // enters this area, we should show the controls and prevent the hiding of them.
        private const double VerticalControlMargin = 200;

        // Margins for the sidebar to hide/show it when moving the cursor on its vicinity
        private const double SidebarMargin = 300;

        #endregion Constants here

        #region Declarations

        /// <summary>
        /// Maps each page view mode to its localized display label. Bound lists show the labels,
        /// and setters turn a chosen label back into the enum with a reverse lookup, so the labels
        /// must be distinct.
        /// </summary>
        private Dictionary<PageViewType, string> PageViewTypesToStringKeys;
        /// <summary>
        /// Maps each page transition to its localized label; DefaultPageTransitionType reads and
        /// writes through it in both directions.
        /// </summary>
        private Dictionary<PageTransition, string> PageTransitionToStringKeys;
        
        // Reference to the PageViewer that renders the book
        private PageViewer _pageViewer;
        /// <summary>
        /// Window-relative point recorded by ToggleAllControlsBeginCommand when a press or touch
        /// starts; ToggleAllControlsCommand compares the release point with it to tell a tap from a
        /// drag.
        /// </summary>
        private Point _toggleAllControlsBeginPoint = new Point();  

        // Rendering and navigation properties
        private SizeConstraint _sizeConstraint = SizeConstraint.FitWidthAndHeight;

        // CurrentPosition Properties
        private TextPosition _currentPosition = TextPosition.Invalid;
        private DateTime _lastMouseMove = DateTime.MinValue;

        // Fields for State Management
        private ExpandedStates _sideBarExpandedState = ExpandedStates.Collapsed;
        /// <summary>
        /// Starts true, so the first InitialRenderingCompletedMessage is treated as the end of
        /// opening and hides the loading state; TryToOpen sets it again before loading a document.
        /// </summary>
        private bool _isOpening = true;
        /// <summary>
        /// Favorites manager of the current document, kept so its CollectionChanged handler can be
        /// detached when the document changes or the view is released.
        /// </summary>
        private IFavorites _favoritesManager;

        // Provides access to services
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Two-second timer that hides partially shown controls. It is not stopped by its own tick,
        /// so it keeps polling until HideControls or a tap stops it.
        /// </summary>
        private readonly DispatcherTimer _hideControlsTimer;

        // Mini-model navigation fields
        private LibraryBook _book;
        /// <summary>
        /// Null until TryToOpen creates it on the worker thread; members that bindings can read
        /// before opening, or after Release, check it for null first.
        /// </summary>
        private IDocumentSource _documentSource;
        /// <summary>
        /// Delivered by DocumentStructureReadyMessage. Until it arrives PageCount is 0,
        /// FinalPageIndex is null and UpdatePageNumbers does nothing.
        /// </summary>
        private IDocumentStructure _documentStructure;
        /// <summary>
        /// Backing value of PageLayout; it is written only after the two-page spread check in the
        /// setter passes.
        /// </summary>
        private PageLayout _pageLayout;
        /// <summary>
        /// Zero-based page index reported by the viewer. It can hold a fraction, so the page
        /// helpers floor it before use.
        /// </summary>
        private double _pageNumber;

        /// <summary>
        /// Makes OnCurrentStateChanged open the book only on the first Reveal state, even if that
        /// state is entered again later.
        /// </summary>
        private bool _isRevealed;

        // Field representing which of the "Zones" that are open right now.
        // ControlsVisiblity enum value base these on a bit flag set
        private ControlsVisibility _controlsVisibility;
        /// <summary>
        /// At most one of the two popups is open at a time; opening either one through its setter
        /// closes the other.
        /// </summary>
        private bool _isFontPopupOpen;
        private bool _isFlowPopupOpen;
        /// <summary>
        /// Set when a popup closes, so that the next timer tick restores
        /// _previousControlsVisibility before deciding whether to hide anything.
        /// </summary>
        private bool _wasPopupJustClosed;
        /// <summary>
        /// Snapshot of the zone visibility, taken by PauseControlVisibility whenever a popup opens
        /// or is set open again.
        /// </summary>
        private ControlsVisibility _previousControlsVisibility;

        /// <summary>
        /// Although the values are bits and All combines the four zone bits, the code compares
        /// whole values with equality, so the state is always exactly one zone, All, or None.
        /// </summary>
        [Flags]
        private enum ControlsVisibility
        {
            /// <summary>
            /// None maps to the HideAllControls visual state in UpdateVisualState and never starts
            /// the hide timer.
            /// </summary>
            None = 0,
            Center = 0x1, // 0001
            Top = 0x2, // 0010
            Bottom = 0x4, // 0100
            Reading = 0x8, // 1000
            /// <summary>
            /// All maps to ShowAllControls. Like None, it does not start the hide timer, and the
            /// timer tick leaves it alone.
            /// </summary>
            All = 0xF, // 1111
        }

        private bool _isPaginationComplete;
        /// <summary>
        /// Anchor request for a part that was not yet paginated. The PartPaginated handler for that
        /// part replays it, and a later valid GoToPositionMessage discards it.
        /// </summary>
        private GoToAnchorMessage _delayedGoToAnchorMessage;

        #region Properties
        /// <summary>
        /// When true, taps and mouse movement no longer change which controls are shown.
        /// </summary>
        public bool IsMouseControlsTrackingDisabled { get; set; }
        
        private bool _isPanningInZoom = false;

        private string _colorSchemeName;

        /// <summary>
        /// Last selected text from SelectionChangedMessage. CopyCommand is built with whatever it
        /// holds when the command is read.
        /// </summary>
        private string _selectedText;

        #endregion
#endregion

        //--------------------------------------------------------------------------
        #region Constructors

        /// <summary>
        /// Sets the initial state, then wires up some events.
        /// </summary>
        public ReadingViewModel()
            : base()
        {
            //----------------------------------------------------------------------
            // Wire up event aggregations
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            // This list must stay identical to the Unsubscribe list in Release, so that a released
            // view stops receiving these messages.
            _eventAggregator.Subscribe<GoToAnchorMessage>(this);
            _eventAggregator.Subscribe<GoToPositionMessage>(this);
            _eventAggregator.Subscribe<SideBarChangedMessage>(this);
            _eventAggregator.Subscribe<SelectionChangedMessage>(this);
            _eventAggregator.Subscribe<SelectionCompletedMessage>(this);
            _eventAggregator.Subscribe<DocumentStructureReadyMessage>(this);
            _eventAggregator.Subscribe<PaginationInvalidatedMessage>(this);
            _eventAggregator.Subscribe<PaginationStartedMessage>(this);
            _eventAggregator.Subscribe<PartPaginatedMessage>(this);
            _eventAggregator.Subscribe<PartCacheOpenFailedMessage>(this);
            _eventAggregator.Subscribe<PartCacheErrorMessage>(this);
            _eventAggregator.Subscribe<InitialRenderingCompletedMessage>(this);
            _eventAggregator.Subscribe<ReadLogicMessage>(this);
            _eventAggregator.Subscribe<PlayMediaMessage>(this);
            _eventAggregator.Subscribe<ViewChangeMessage>(this);
            _eventAggregator.Subscribe<FocusMessage>(this);

            //----------------------------------------------------------------------
            // Set Defaults

            // Set page layout before we do anything else
            PageLayout = UserSettings.Instance.DefaultPageLayout;

            // Set the time it takes for the "show all controls" animation.
            AllControlsShowingBeginTime = TimeSpan.FromSeconds(0.6);

            // Create the hide controls timer.
            _hideControlsTimer = new DispatcherTimer();
            // Partially shown controls are checked for hiding every two seconds after
            // UpdateVisualState starts the timer.
            _hideControlsTimer.Interval = TimeSpan.FromSeconds(2);
            _hideControlsTimer.Tick += HideControlsTimer_Tick;

            // The labels are looked up once, at construction, so later display text for the view
            // modes comes from these stored strings.
            PageViewTypesToStringKeys = new Dictionary<PageViewType, string>();
            PageViewTypesToStringKeys.Add(PageViewType.FlowOptimized, LocalizedStrings.Lookup("reading_page_view_flow_text"));
            PageViewTypesToStringKeys.Add(PageViewType.Original, LocalizedStrings.Lookup("reading_page_view_original_layout"));
            PageViewTypesToStringKeys.Add(PageViewType.ReadLogic, LocalizedStrings.Lookup("reading_page_view_guided_zoom"));

            PageTransitionToStringKeys = new Dictionary<PageTransition, string>();
            // The transition labels use a different lookup helper than the view mode labels; both
            // are used only as display text and as reverse-lookup keys.
            PageTransitionToStringKeys.Add(PageTransition.Slide, LocalStringExtension.Lookup("settings_page_transition_slide"));
            PageTransitionToStringKeys.Add(PageTransition.Curl, LocalStringExtension.Lookup("settings_page_transition_curl"));
        }

        #endregion Constructors here

        #region Public Properties

        /// <summary>
        /// Setting an unknown name does nothing, because the lookup yields no scheme. A known name
        /// stores the scheme's own Name, applies its colors and, when a document is open, saves the
        /// name into that document's settings.
        /// </summary>
        public string ColorSchemeName
        {
            get
            {
                return _colorSchemeName;
            }
            set
            {
                if (_colorSchemeName != value)
                {
                    var colorScheme = ColorSchemes.GetColorScheme(value);
                    if (colorScheme != null)
                    {
                        _colorSchemeName = colorScheme.Name;

                        // FlowRenderingSettings is replaced as a whole rather than changed in
                        // place. This keeps font, line spacing and size, swaps in the scheme's
                        // colors, and makes the RenderingSettings setter raise its change
                        // notification.
                        RenderingSettings = new FlowRenderingSettings(RenderingSettings.Font, RenderingSettings.LineSpacing, RenderingSettings.FontSize,
                          colorScheme.Foreground, colorScheme.Background);

                        if (DocumentSource != null && DocumentSource.DocumentSettings != null)
                        {
                            DocumentSource.DocumentSettings.ColorSchemeName = colorScheme.Name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The private setter moves the favorites CollectionChanged handler from the old document's
        /// manager to the new one, so bookmark flags refresh only for the active document;
        /// assigning null leaves no manager attached.
        /// </summary>
        public IDocumentSource DocumentSource
        {
            get { return _documentSource; }
            private set
            {
                if (_documentSource != value)
                {
                    if (_favoritesManager != null)
                    {
                        _favoritesManager.CollectionChanged -= FavoritesManagerCollectionChanged;
                    }

                    _documentSource = value;
                    _favoritesManager = _documentSource != null ? _documentSource.DocumentSettings.FavoritesManager() : null;

                    if (_favoritesManager != null)
                    {
                        _favoritesManager.CollectionChanged += FavoritesManagerCollectionChanged;
                    }

                    NotifyPropertyChanged(() => DocumentSource);
                }
            }
        }

        /// <summary>
        /// Any favorites change may affect either page of the visible spread, so both bookmark
        /// flags are re-read.
        /// </summary>
        private void FavoritesManagerCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged(() => IsBookmarkedLeft);
            NotifyPropertyChanged(() => IsBookmarkedRight);
        }

        /// <summary>
        /// PageCount and HasMultipleFormats are re-raised with Book because bindings read them
        /// together with the book.
        /// </summary>
        public TORVALIX.Data.LibraryBook Book
        {
            get { return _book; }
            set
            {
                if (_book != value)
                {
                    _book = value;
                    NotifyPropertyChanged(() => Book);
                    NotifyPropertyChanged(() => PageCount);
                    NotifyPropertyChanged(() => HasMultipleFormats);
                }
            }
        }
        
        /// CONTROLS
        public ExpandedStates SideBarExpandedState 
        { 
          get 
          { 
            return _sideBarExpandedState;
          }
          // Notifies even when the value is unchanged; expanding the sidebar also closes any
          // overlay, such as the selection context menu.
          set 
          {
            _sideBarExpandedState = value;
            NotifyPropertyChanged(() => SideBarExpandedState);
            if (value == ExpandedStates.Expanded)
            {
              RegionView.HideOverlay(this);
            }
          }
        }

        public PageLayout PageLayout
        {
            get { return _pageLayout; }
            set
            {
                // Outside accessible mode, an XPS book whose metadata requires a two-page spread
                // rejects any other layout: an alert is shown and the old value is kept. The
                // constructor's default assignment runs before a document exists, so it skips this
                // check.
                if (_pageLayout != value)
                {
                    // Validate that single page layout is not being attempted with a first run document
                    if (!UserSettings.Instance.EnableAccessibleMode && DocumentSource != null && DocumentSource.DocumentAccess is XpsDocumentAccess)
                    {
                        var xpsDocumentAccess = DocumentSource.DocumentAccess as XpsDocumentAccess;
                        
                        if (xpsDocumentAccess.Metadata.TwoPageSpreadRequired && value != PageLayout.TwoPageSpread)
                        {
                            var errorMessage = LocalizationHelper.Lookup("two_page_spread_required");
                            MessageDialog.Alert(errorMessage);
                            return;
                        }
                    }


                    // Saved both here and in the open document's settings, so TryToOpen can
                    // restore it the next time the book opens.
                    _pageLayout = value;
                    if(DocumentSource != null && DocumentSource.DocumentSettings != null)
                      DocumentSource.DocumentSettings.PageLayout = value;

                    RegionView.HideOverlay(this);
                    NotifyPropertyChanged(() => PageLayout);
                }
            }
        }

        public List<string> PageTransitionTypes
        {
            // Display labels of the transitions that can be chosen, taken from the label map.
            get { return PageTransitionToStringKeys.Values.ToList(); }
        }
        
        public string DefaultPageTransitionType
        {
            // Shows the label of the global default transition. The setter finds the transition
            // whose label equals the given text, and Single throws if no label or several labels
            // match.
            get { return PageTransitionToStringKeys[UserSettings.Instance.DefaultPageTransitionType]; }
            set { PageTransition = PageTransitionToStringKeys.Single(kvp => kvp.Value == value).Key; }
        }

        public string ViewSettingsTitle
        {
            get
            {
                // Flow-capable documents get the flow settings title; every other case, including
                // no open document, gets the fixed-layout title.
                if (HasFlowFormatOptions)
                    return LocalizedStrings.Lookup("acc_reading_view_flow_text_settings");

                return LocalizedStrings.Lookup("acc_reading_view_fixed_text_settings");
            }
        }

        public ImageSource ViewSettingsTitleIcon
        {
            get
            {
                // A new bitmap is built on each read, picked by the same flow-versus-fixed test as
                // ViewSettingsTitle.
                if (HasFlowFormatOptions)
                    return new BitmapImage(new Uri("/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/adjustable_text.png", UriKind.RelativeOrAbsolute));

                return new BitmapImage(new Uri("/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/original.png", UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Kept in the global user settings rather than per document, so a change applies to every
        /// book; changing it also closes any overlay.
        /// </summary>
        public PageTransition PageTransition
        {
            get { return UserSettings.Instance.DefaultPageTransitionType; }
            set
            {
                if (PageTransition != value)
                {
                    UserSettings.Instance.DefaultPageTransitionType = value;
                    RegionView.HideOverlay(this);
                    NotifyPropertyChanged(() => PageTransition);
                }
            }
        }
        
        /// <summary>
        /// Toggled between fit width and fit width and height by the ViewChangeMessage handler for
        /// fixed-format books.
        /// </summary>
        public SizeConstraint SizeConstraint
        {
            get { return _sizeConstraint; }
            set
            {
                if (_sizeConstraint != value)
                {
                    _sizeConstraint = value;
                    NotifyPropertyChanged(() => SizeConstraint);
                }
            }
        }

        public TextPosition CurrentPosition
        {
            get { return _currentPosition; }
            set
            {
                // Skipped when unchanged. Otherwise the value is saved to the document settings so
                // TryToOpen restores it on the next open, and DocumentDescription is re-raised
                // because its page label comes from this position.
                if (_currentPosition != value)
                {
                    _currentPosition = value;
                    if (DocumentSource != null && DocumentSource.DocumentSettings != null)
                      DocumentSource.DocumentSettings.CurrentPosition = value;

                    NotifyPropertyChanged(() => CurrentPosition);
                    NotifyPropertyChanged(() => DocumentDescription);
                    RegionView.HideOverlay(this);
                }
            }
        }

        public double PageNumber
        {
            get { return _pageNumber; }
            set
            {
                if (_pageNumber == value) return;// required to make addBookmarks in SPT work properly

                // The bookmark flags and IsLeftPage depend on the page through GetPage, so they
                // are re-raised along with both page number forms.
                _pageNumber = value;

                RegionView.HideOverlay(this);
                // Update the UI with the new value
                NotifyPropertyChanged(() => PageNumber);
                NotifyPropertyChanged(() => OneBasedPageNumber);

                // also update the bookmark status
                NotifyPropertyChanged(() => IsBookmarkedLeft);
                NotifyPropertyChanged(() => IsBookmarkedRight);
                NotifyPropertyChanged(() => IsLeftPage);
            }
        }

        /// <summary>
        /// Notifies on every set, even when unchanged. TryToOpen sets it from the background
        /// worker, and the InitialRenderingCompleted handler clears it.
        /// </summary>
        public bool IsOpening
        {
            get { return _isOpening; }
            set
            {
                _isOpening = value;
                NotifyPropertyChanged(() => IsOpening);
            }
        }

        public bool IsBookmarkedLeft
        {
            // True when a favorite covers the left page of the current spread. Setting it adds or
            // removes that favorite through ProcessFavorite, and then re-raises the flag.
            get { return GetFavoriteForPage(true) != null; }
            set
            {
                ProcessFavorite(true, value);
                NotifyPropertyChanged(() => IsBookmarkedLeft);
            }
        }

        public bool IsBookmarkedRight
        {
            // Same as IsBookmarkedLeft, for the right page of the spread.
            get { return GetFavoriteForPage(false) != null; }
            set
            {
                ProcessFavorite(false, value);
                NotifyPropertyChanged(() => IsBookmarkedRight);
            }
        }

        /// <summary>
        /// True when the page at PageNumber is a left (odd) page: shown alone, its bookmark is
        /// IsBookmarkedLeft, while an even page's is IsBookmarkedRight.
        /// </summary>
        public bool IsLeftPage
        {
            get { return GetPage(true) == (int)Math.Floor(PageNumber); }
        }

        /// <summary>
        /// Adding is skipped when a favorite already exists, when the page's first text position is
        /// invalid, or when no page index can be found for it. Removing does nothing when no
        /// favorite exists. The collection change then refreshes both flags through
        /// FavoritesManagerCollectionChanged.
        /// </summary>
        private void ProcessFavorite(bool isLeft, bool add)
        {
          var favorite = GetFavoriteForPage(isLeft);
          if (add)
          {
            if (favorite == null)
            {
              TextPosition textPosition = GetPageTextPosition(isLeft);
              if (textPosition.IsValid)
              {
                int? pageIndex = DocumentStructureHelper.GetPageIndex(_documentStructure, textPosition);
                  if (pageIndex != null)
                  {
                      // The new entry carries a thumbnail of the page, fetched by page index from
                      // the document access.
                      var thumbnail = _documentSource.DocumentAccess.GetThumbnail((int)pageIndex);
                      favorite = new FavoriteEntry(_documentStructure, textPosition, (int)pageIndex, thumbnail);
                      _favoritesManager.Add(favorite);
                  }
              }
            }
          }
          else
          {
            if (favorite != null)
            {
              _favoritesManager.Remove(favorite);
            }
          }
        }

        /// <summary>
        /// Pairs zero-based pages into spreads of an odd left page and the even page after it. For
        /// PageNumber 3.5, the floor is 3: left gives 3 and right gives 4. For 4, left gives 3 and
        /// right 4. For 0, right gives 0 and left gives -1.
        /// </summary>
        private int GetPage(bool isLeft)
        {
          int page = (int)Math.Floor(this.PageNumber);

          int mod = page % 2;
          if (mod == 1 && !isLeft)
          {
            page++;
          }
          else if (mod == 0)
          {
            if (isLeft)
            {
              page--;
            }
          }

          return page;
        }

        /// <summary>
        /// Returns null when no document or document settings are open; otherwise asks the
        /// favorites manager for the entry at that page's text range.
        /// </summary>
        private FavoriteEntry GetFavoriteForPage(bool isLeft)
        {
          if (DocumentSource == null || DocumentSource.DocumentSettings == null)
          {
            return null;
          }

          return _favoritesManager.FavoriteForPosition(GetPageTextRange(isLeft));
        }

        private TextRange GetPageTextRange(bool isLeft)
        {
          // Text range of the left or right page of the current spread, as chosen by GetPage.
          return DocumentStructureHelper.GetTextRangeForPage(_documentStructure, GetPage(isLeft));
        }

        private TextPosition GetPageTextPosition(bool isLeft)
        {
          // First text position on that page, used as the anchor for a new favorite.
          return DocumentStructureHelper.GetFirstPositionOnPage(_documentStructure, GetPage(isLeft));
        }

        public double OneBasedPageNumber
        {
            // Bindings show pages from 1; setting this stores the value minus one in PageNumber.
            get { return PageNumber + 1; }
            set { PageNumber = value - 1; }
        }

        public int PageCount
        {
            get
            {
                // Reads 0 until the document structure arrives, and afterwards the total from the
                // structure helper, which grows as parts are paginated.
                if (_documentStructure != null)
                {
                    return DocumentStructureHelper.GetTotalPageCount(_documentStructure);
                }
                return 0;
            }
        }

        public bool IsPaginationComplete
        {
            get { return _isPaginationComplete; }
            private set
            {
                if (_isPaginationComplete != value)
                {
                    _isPaginationComplete = value;
                    NotifyPropertyChanged(() => IsPaginationComplete);
                }
            }
        }

        /// <summary>
        /// Flow-capable documents list the flow and original labels; fixed-only XPS documents list
        /// original and guided zoom. When neither test holds, for example with no open document,
        /// the list is empty.
        /// </summary>
        public IEnumerable<string> PageViewTypes
        {
            get 
            {
                foreach (var kp in PageViewTypesToStringKeys)
                {
                    if (HasFlowFormatOptions)
                    {
                        if(kp.Key != PageViewType.ReadLogic)
                          yield return kp.Value;
                    }
                    if (HasFixedFormatOptions)
                    {
                        if(kp.Key == PageViewType.ReadLogic)
                            yield return kp.Value;
                    }
                    if (HasFixedFormatOptions)
                    {
                        if(kp.Key == PageViewType.Original)
                            yield return kp.Value;
                    }
                }
            }
        }

        public string CurrentPageViewType
        {
            get
            {
                // The getter maps the current mode to its label; the setter ignores changes while
                // no document is open and reverse-maps the label with Single, which throws on an
                // unknown label.
                return PageViewTypesToStringKeys[CurrentPageView];
            }
            set
            {
                if (DocumentSource != null)
                {
                    CurrentPageView = PageViewTypesToStringKeys.Single(kvp => kvp.Value == value).Key;
                    NotifyPropertyChanged(() => CurrentPageViewType);
                    NotifyPropertyChanged(() => IsReadLogicActive);
                }
            }
        }

        public PageViewType CurrentPageView
        {
            get 
            {
                if (DocumentSource != null)
                {
                    // Read from the document settings, so each book remembers its own mode;
                    // Original is reported while no document is open.
                    return DocumentSource.DocumentSettings.CurrentPageViewType;
                }
                return PageViewType.Original;
            }
            set
            {
                PageViewType previousPageViewType = DocumentSource.DocumentSettings.CurrentPageViewType;

                DocumentSource.DocumentSettings.CurrentPageViewType = value;
                NotifyPropertyChanged(() => CurrentPageView);
                // A format change is published only when moving between the flow and original
                // views. Turning guided zoom on or off has ReadLogic on one side, so it publishes
                // nothing.
                if (value != PageViewType.ReadLogic && previousPageViewType != PageViewType.ReadLogic)
                {
                    _eventAggregator.Publish(new ChangeViewFormatMessage(value));
                }
            }
        }

        #endregion Public Properties here

        #region Commands

        /// <summary>
        /// Gets the ToggleAllControlsCommand for this page.
        /// </summary>
        public ICommand ToggleAllControlsCommand
        {
            get
            {
                // A new command object is built on each read of the property; the same holds for
                // the other commands here.
                return new RelayCommand(input =>
                {
                    if (IsMouseControlsTrackingDisabled)
                    {
                        return;
                    }

                    // Inputs that are not InputEventArgs leave this false, so the command does
                    // nothing for them.
                    bool didClick = false;
                    if (input is InputEventArgs)
                    {
                        // If this event was a touch event or a mouse down followed by a mouse up...
                      Point mouseDownPoint = new Point();
                    InputEventArgs inputEvent = input as InputEventArgs;
                    object sender = inputEvent.OriginalSource;
                    if (inputEvent is MouseEventArgs)
                    {
                          mouseDownPoint = (inputEvent as MouseEventArgs).GetPosition(Application.Current.MainWindow);
                    }
                    else if (inputEvent is TouchEventArgs)
                    {
                          // Touch taps also close the flow popup, because that popup opens only
                          // through touch, while the mouse uses hover.
                          mouseDownPoint = (inputEvent as TouchEventArgs).GetTouchPoint(Application.Current.MainWindow).Position;
                      // Close the extra popups when a touch action is occuring. These popups are only active when touching on the screen
                      // opposed to hovering with the mouse
                      if (IsFlowPopupOpen)
                      {
                        IsFlowPopupOpen = false;
                      }
                    }
                        // Check to see if the position of the mouse moved beyond the drag threshold since being pressed down.
                      if (Math.Abs(mouseDownPoint.X - _toggleAllControlsBeginPoint.X) < 7 &&
                          Math.Abs(mouseDownPoint.Y - _toggleAllControlsBeginPoint.Y) < 7)
                        {
                            // Within 7 pixels on both axes counts as a tap. Pressed at (100,100)
                            // and released at (104,103) toggles the controls; released at
                            // (110,100) is a drag and changes nothing.
                            didClick = true;
                        }
                    }

                    // If the values for the mouse down and up events were below the threshold for panning
                    if (didClick)
                    {
                        // The timer is stopped so it cannot hide the controls right after the user
                        // toggled them.
                        _hideControlsTimer.Stop();

                        // Check to see if any of the controls are visible
                        if (_controlsVisibility == ControlsVisibility.All)
                        {
                            // Only the full set counts as shown here: any single zone, or none,
                            // leads to ShowAllControls instead.
                            HideControls();
                        }
                        else
                        {
                            ShowAllControls();
                        }
                    }                   
                });
            }
        }

        /// <summary>
        /// Gets the ToggleAllControlsBeginCommand for this page.
        /// </summary>
        public ICommand ToggleAllControlsBeginCommand
        {
            get
            {
                // Records where a press or touch began, in main window coordinates, for
                // ToggleAllControlsCommand to compare against; other input types leave the
                // previous point in place.
                return new RelayCommand(input =>
                {
                    if (input is MouseEventArgs)
                    {
                        MouseEventArgs e = input as MouseEventArgs;
                        object sender = e.OriginalSource;

                        _toggleAllControlsBeginPoint = e.GetPosition(Application.Current.MainWindow);
                    }
                    else if (input is TouchEventArgs)
                    {
                        TouchEventArgs e = input as TouchEventArgs;
                        object sender = e.OriginalSource;

                        _toggleAllControlsBeginPoint = e.GetTouchPoint(Application.Current.MainWindow).Position;
                    }
                });
            }
        }

        private bool IsInVerticalControlMargin
        {
            get
            {
                // Without a main window the mouse cannot be placed, so it is treated as outside
                // both margins.
                if (Application.Current.MainWindow == null)
                {
                    return false;
                }

                double mousePosY = Mouse.GetPosition(Application.Current.MainWindow).Y;
                // True within 200 pixels of the top or bottom edge. With a window 800 pixels high,
                // Y values below 200 or above 600 qualify, and the timer tick then keeps the
                // controls shown.
                return mousePosY < VerticalControlMargin || mousePosY > Application.Current.MainWindow.ActualHeight - VerticalControlMargin;
            }
        }

        public ICommand ShowMouseControlsCommand
        {
            get
            {
                return new RelayCommand(args =>
                {
                    if (IsMouseControlsTrackingDisabled)
                    {
                        return;
                    }

                    // Mouse movement never narrows the view from all controls down to a single
                    // zone.
                    if (_controlsVisibility == ControlsVisibility.All)
                    {
                        return;
                    }

                    // Expanded sidebar should not activate controls
                    if (SideBarExpandedState == ExpandedStates.Expanded)
                    {
                        return;
                    }

                    // Arguments that are not mouse events show every control instead of choosing a
                    // zone.
                    var e = args as MouseEventArgs;
                    if (e == null)
                    {
                        UpdateVisualState(ControlsVisibility.All);
                        return;
                    }

                    // Zones are tested in order: top band right of the sidebar, then sidebar
                    // strip, then bottom band, then center. In an 800-pixel window, (500,50) gives
                    // Top, (100,50) gives Reading because X is under 300, (500,700) gives Bottom,
                    // and (500,400) gives Center.
                    Point mousePos = e.GetPosition(Application.Current.MainWindow);
                    ControlsVisibility controlsVisibility;
                    if (mousePos.Y < VerticalControlMargin 
                      && mousePos.X > SidebarMargin)
                    {
                        controlsVisibility = ControlsVisibility.Top;
                    }                    
                    else if (mousePos.X < SidebarMargin)
                    {
                        controlsVisibility = ControlsVisibility.Reading;
                    }
                    else if (mousePos.Y > Application.Current.MainWindow.ActualHeight - VerticalControlMargin)
                    {
                        controlsVisibility = ControlsVisibility.Bottom;
                    }
                    else
                    {
                        controlsVisibility = ControlsVisibility.Center;
                    }

                    UpdateVisualState(controlsVisibility);
                });
            }
        }

        /// <summary>
        /// Gets the StopReadingCommand for this page.
        /// </summary>
        public ICommand StopReadingCommand
        {
            get
            {
                return new RelayCommand(parameter =>
                {
                    // Only publishes the stop request; whoever receives the message carries out
                    // the stop.
                    _eventAggregator.Publish(new StopReadingMessage());
                });
            }
        }

        public ICommand ZoomInCommand
        {
            get
            {
                return new RelayCommand(parameter =>
                {
                    // Each step changes the zoom by 0.2 through ZoomLevel, which enters panning
                    // mode for any level other than exactly 1.
                    ZoomLevel += 0.2;
                });
            }
        }

        public ICommand ZoomOutCommand
        {
            get
            {
                return new RelayCommand(parameter =>
                {
                    ZoomLevel -= 0.2;
                });
            }
        }

        public ICommand ExitZoomCommand
        {
            get
            {
                return new RelayCommand(parameter =>
                {
                    // Resets to exactly 1. ZoomLevel then clears panning itself, and this line
                    // clears it a second time.
                    ZoomLevel = 1;
                    IsPanningInZoom = false;
                });
            }
        }

        public bool IsPanningInZoom
        {
            get { return _isPanningInZoom; }
            set
            {
                // Panning closes any overlay and shows a hand cursor on the main window; leaving
                // panning restores the arrow cursor.
                _isPanningInZoom = value;
                if (value)
                {
                    RegionView.HideOverlay(this);
                    Application.Current.MainWindow.Cursor = Cursors.Hand; //changes the cursor                    
                }
                else
                {
                    Application.Current.MainWindow.Cursor = Cursors.Arrow;
                }
                NotifyPropertyChanged(() => IsPanningInZoom);
            }
        }

        private double _zoomLevel = 1;

        public double ZoomLevel
        {
            get { return _zoomLevel; }
            set
            {
                // There is no equality check, so every set re-raises the value and the zoom visual
                // state: Zoomed for any level other than 1, NoZoom for 1.
                _zoomLevel = value;
                NotifyPropertyChanged(() => ZoomLevel);
                if (_zoomLevel != 1)
                {
                    IsPanningInZoom = true;
                    NotifyStateChanged(ZoomStates.Zoomed);
                }
                else
                {
                    IsPanningInZoom = false;
                    NotifyStateChanged(ZoomStates.NoZoom);
                }
            }
        }

        /// <summary>
        /// Delay for the show-all-controls animation; the constructor sets it to 0.6 seconds.
        /// </summary>
        public TimeSpan AllControlsShowingBeginTime { get; set; }

        /// <summary>
        /// Gets or sets if the flow popup is open. Changeing this property also governs the
        /// all controls visibility (We do not want it to go away when the popup is going)
        /// </summary>
        public bool IsFlowPopupOpen
        {
            get { return _isFlowPopupOpen; }
            set 
            {
                bool oldValue = _isFlowPopupOpen;

                _isFlowPopupOpen = value;
                // Opening this popup closes the font popup by writing its field directly, so
                // PauseControlVisibility runs only for this popup's own change.
                if (_isFlowPopupOpen && _isFontPopupOpen)
                {
                    _isFontPopupOpen = false;
                }
                // Fix EFI 1651 - Defer update until message loop is idle so the radio button event has time to process, otherwise it may think it is
                //   unchecked if this is the checked radio button
                Execute.EndOfMessageLoop(() => 
                {
                    // Both flags are raised together because this setter may also have closed the
                    // font popup.
                    NotifyPropertyChanged(() => IsFlowPopupOpen);
                    NotifyPropertyChanged(() => IsFontPopupOpen);  
                });
                // Sets the popup flag before this call, so UpdateVisualState is already blocked by
                // IsPopupOpen while the popup is open.
                PauseControlVisibility(value, oldValue);
            }
        }

        /// <summary>
        /// Restarts the hide timer when a popup has just closed,
        /// otherwise remembers the current controls visibility.
        /// </summary>
        /// <param name="currentValue">The new open state of the popup.</param>
        /// <param name="oldValue">The previous open state of the popup.</param>
        private void PauseControlVisibility(bool currentValue, bool oldValue)
        {
            // On a close (true to false), the hide timer restarts and the next tick restores the
            // saved visibility. Any other change, including opening or setting an already open
            // popup again, records the current visibility instead.
            if (currentValue == false && oldValue == true)
            {
                _hideControlsTimer.Start();
                _wasPopupJustClosed = true;
            }
            else
            {
                _previousControlsVisibility = _controlsVisibility;
            }
        }

        public bool IsFontPopupOpen
        {
            get { return _isFontPopupOpen; }
            set
            {
                bool oldValue = _isFontPopupOpen;

                _isFontPopupOpen = value;
                // Opening this popup closes the flow popup by writing its field directly; both
                // flags are raised right away, unlike in IsFlowPopupOpen.
                if (_isFontPopupOpen == true && _isFlowPopupOpen == true)
                {
                    _isFlowPopupOpen = false;
                }

                // Fix EFI 2161 - the IsFontPOpupOpen property wasn't being set correclty for
                //   assigning the radio button status for the font menu
                NotifyPropertyChanged(() => IsFlowPopupOpen);
                NotifyPropertyChanged(() => IsFontPopupOpen);

                PauseControlVisibility(value, oldValue);
            }
        }

        public bool IsPopupOpen
        {
          get
          {
            // While either popup is open, UpdateVisualState ignores every request and the timer
            // tick never hides controls.
            return IsFlowPopupOpen || IsFontPopupOpen;
          }
        }

        private FlowRenderingSettings _renderingSettings = FlowRenderingSettings.DefaultSettings;
        public FlowRenderingSettings RenderingSettings
        {
            get { return _renderingSettings; }
            set
            {
                // Raises a change only when a different settings object is assigned;
                // ColorSchemeName and SelectedFontSize always assign new objects.
                if (_renderingSettings != value)
                {
                    _renderingSettings  = value;
                    NotifyPropertyChanged(() => RenderingSettings);
                }
            }
        }

        public ICommand ChangeFlowTextColorSchemeCommand
        {
          get
          {
            return new RelayCommand(x =>
            {
                // The command parameter is converted to text and passed to ColorSchemeName; a null
                // parameter does nothing.
                if (x != null)
                  ColorSchemeName = x.ToString();
            });
          }
        }

        public ICommand BuyCommand
        {
            get
            {
                return new RelayCommand(x =>
                {
                    // Navigates to the store view for the current book.
                    ApplicationModel.Current.Navigation.Navigate(new NavigationItem<StoreView>(Book));
                });
            }
        }

        public ICommand CloseBookCommand
        {
            get { return new RelayCommand(param =>
            {
              // BookmarkIn runs only when the reader is past the first page of the first part. It
              // pairs with BookmarkOut in the InitialRenderingCompleted handler.
              if (CurrentPosition.PartIndex > 0 || _documentStructure != null && DocumentStructureHelper.GetPageIndex(_documentStructure, CurrentPosition) > 0)
              {
                  NotifyStateChanged(BookmarkStates.BookmarkIn);
              }
                _eventAggregator.Publish(new BookActionMessage(BookActions.Close));
                // Publishes the close action, then navigates back after a delay set to the
                // SidebarMargin value of 300, given here in milliseconds.
                AnimationHelper.Delay(TimeSpan.FromMilliseconds(SidebarMargin), () => ApplicationModel.Current.Navigation.NavigateBack());
            }); }
        }

        public ICommand ToggleReadLogicCommand
        {
            get
            {
                return new RelayCommand(param =>
                    {
                        // Switches through CurrentPageViewType, so the choice is saved per
                        // document and no format change message is published. The zoom visual
                        // state follows the new mode.
                        if (IsReadLogicActive)
                        {
                            CurrentPageViewType = PageViewTypesToStringKeys[PageViewType.Original];
                            NotifyStateChanged(ZoomStates.NoZoom);
                        }
                        else
                        {
                            CurrentPageViewType = PageViewTypesToStringKeys[PageViewType.ReadLogic];
                            NotifyStateChanged(ZoomStates.Guided);
                            // Focus goes to the viewer only after the message loop runs, so the
                            // guided mode can receive keys once the layout has updated.
                            Execute.EndOfMessageLoop(() =>
                            {
                                if (_pageViewer != null)
                                {
                                    _pageViewer.Focus();
                                }
                            });
                        }
                        RegionView.HideOverlay(this);
                        NotifyPropertyChanged(() => IsReadLogicActive);
                        // The next-page arrow image depends on guided mode, so it is re-raised
                        // with the mode.
                        NotifyPropertyChanged(() => PageRightImageSource);
                    });
            }
        }

        public double SelectedFontSize
        {
            get { return RenderingSettings.FontSize; }
            set
            {
                FlowRenderingSettings renderingSettings = RenderingSettings;
                // Setting the size already in use returns without saving or notifying.
                if (renderingSettings.FontSize == value)
                    return;

                if (DocumentSource != null && DocumentSource.DocumentSettings != null)
                {
                    DocumentSource.DocumentSettings.SelectedFontSize = value;
                }

                // The rendering settings are rebuilt with the new size and the existing font,
                // spacing and colors; the size is also saved to the document settings.
                RenderingSettings = new FlowRenderingSettings(RenderingSettings.Font, RenderingSettings.LineSpacing, value,
                    RenderingSettings.Foreground, RenderingSettings.Background);
                NotifyPropertyChanged(() => SelectedFontSize);
            }
        }

        public bool CanBuy
        {
            get
            {
                // Needs a book whose transaction type is eReader and a logged-in user.
                return Book != null
                    && Book.BookTransaction == BookTransaction.eReader
                    && LoginHelper.Instance.IsBTLoggedIn;
            }
        }

        /// <summary>
        /// True if the document has more than one Flow format option.
        /// </summary>
        public bool HasMultipleFormats
        {
            get
            {
                if (DocumentSource == null)
                    return false;

                var xpsDocAccess = DocumentSource.DocumentAccess as XpsDocumentAccess;
                if (xpsDocAccess == null)
                    return false;

                // Counts embedded features named EmbeddedEpub or XpsPlaceholder, ignoring case;
                // two or more make this true. Non-XPS documents, and no document at all, give
                // false.
                var embeddedFeatures = xpsDocAccess.Metadata.Features.Where(feature => feature.Name.Equals("EmbeddedEpub", StringComparison.CurrentCultureIgnoreCase) ||
                    feature.Name.Equals("XpsPlaceholder", StringComparison.CurrentCultureIgnoreCase));

                return embeddedFeatures.Count() > 1;
            }
        }
           
        public bool HasFlowFormatOptions
        {
            get
            {
                if (DocumentSource == null)
                    return false;

                // True for EPUB documents and for XPS documents with an embedded EPUB; this is the
                // exact opposite of HasFixedFormatOptions whenever an EPUB or XPS document is
                // open.
                if (DocumentSource.DocumentAccess is EpubDocumentAccess)
                    return true;

                if (DocumentSource.DocumentAccess is XpsDocumentAccess && (DocumentSource.DocumentAccess as XpsDocumentAccess).IsEmbeddedEPub)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// True if the document is shown in a Fixed format only.
        /// </summary>
        public bool HasFixedFormatOptions
        {
            get
            {
                if (DocumentSource == null)
                    return false;

                // True only for XPS documents without an embedded EPUB.
                if (DocumentSource.DocumentAccess is XpsDocumentAccess && !(DocumentSource.DocumentAccess as XpsDocumentAccess).IsEmbeddedEPub)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Returns true if "Guided Zoom" is listed in the available PageViewTypes.
        /// </summary>
        public bool IsReadLogicAvailable
        {
            get
            {
               // Follows from PageViewTypes, so it is true only for fixed-only XPS documents.
               return PageViewTypes.Contains(PageViewTypesToStringKeys[PageViewType.ReadLogic]);
            }
        }

        public bool IsReadLogicActive
        {
            get
            {
                return CurrentPageView == PageViewType.ReadLogic;
            }
        }

        /// <summary>
        /// Returns true if the user has a touch screen.
        /// </summary>
        public bool IsTouchMachine
        {
            get
            {
                // Any tablet device of the Touch type makes this true.
                foreach (TabletDevice tabletDevice in Tablet.TabletDevices)
                {
                    if (tabletDevice.Type == TabletDeviceType.Touch)
                        return true;
                }
                return false;
            }
        }
        #endregion



        public ICommand ShowSideBarCommand
        {
            get
            {
                // Expanding through the property also closes any overlay.
                return new RelayCommand(parameter => SideBarExpandedState = ExpandedStates.Expanded);
            }
        }

        public ImageSource PageRightImageSource
        {
            get
            {
                string imagePath;
                // The guided mode shows its own next-page arrow; this is re-raised whenever guided
                // mode is toggled.
                if (IsReadLogicActive)
                {
                    imagePath = "/Midezo.Themes;component/Arcadia/Images/Reading/Tools/page_next_arrow_guided.png";
                }
                else
                {
                    imagePath = "/Midezo.Themes;component/Arcadia/Images/Reading/Tools/page_next_arrow.png";
                }
                return new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute));
            }
        }

        public ICommand PageViewerFocusedCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    // Keeps the first PageViewer passed in; later calls leave it unchanged, and a
                    // parameter that is not a PageViewer is ignored while the field is still null.
                    if (_pageViewer == null)
                    {
                        _pageViewer = param as PageViewer;
                    }
                });
            }
        }

        public ICommand CopyCommand
        {
            // A new command is built on each read, holding the selection text current at that
            // moment.
            get { return new CopyCommand(DocumentSource, _selectedText); }
        }

        public string DocumentDescription
        {
            get
            {
                // With a page index, the label comes from the structure's page labeler when it has
                // one, or from the index plus one: index 4 without a labeler gives "5". With no
                // index, or an empty label, the description omits the page number.
                int? finalPageIndex = FinalPageIndex;
                if (finalPageIndex.HasValue)
                {
                    var pageLabeler = _documentStructure as IPageLabeler;
                    string pageLabel = pageLabeler == null ? (finalPageIndex.Value + 1).ToString() : pageLabeler.GetPageLabel(finalPageIndex.Value);
                    if (!string.IsNullOrEmpty(pageLabel))
                    {
                        return string.Format(LocalizedStrings.Lookup("reading_book_description_with_page_number_format"), pageLabel, Book.Title);
                    }
                }
                return string.Format(LocalizedStrings.Lookup("reading_book_description_without_page_number_format"), Book.Title);
            }
        }

        /// <summary>
        /// Gets the page index of the current position, if its part has already been paginated.
        /// </summary>
        private int? FinalPageIndex
        {
            get
            {
                int? pageIndex = null;
                if (_documentStructure != null)
                {
                    int paginatedPartCount = 0;
                    // Counts only parts paginated without a gap from part 0. If parts 0 and 1 are
                    // paginated, part 2 is not and part 3 is, the count is 2, so a position in
                    // part 3 still gives null.
                    while (paginatedPartCount < _documentStructure.PartCount && DocumentStructureHelper.IsPartPaginated(_documentStructure, paginatedPartCount))
                    {
                        paginatedPartCount++;
                    }
                    if (CurrentPosition.PartIndex < paginatedPartCount)
                    {
                        pageIndex = DocumentStructureHelper.GetPageIndex(_documentStructure, CurrentPosition);
                    }
                }
                return pageIndex;
            }
        }

        public bool IsAccessibleMode
        {
            get { return UserSettings.Instance.EnableAccessibleMode; }
        }

        public override void Load(object parameters)
        {
            base.Load(parameters);

            // Expects an object array whose first element is the library book; the window title
            // and subtitle then show its title and author.
            var parameter = parameters as object[];
            Book = parameter.ElementAt(0) as TORVALIX.Data.LibraryBook;

            ApplicationModel.Current.Title = Book.Title;
            ApplicationModel.Current.Subtitle = Book.Author;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Marks the book as just opened and shows every control while the book loads.
            Book.LastAccess = DateTime.Now;
            
            ApplicationModel.Current.ViewSizesToApplication = true;
            ShowAllControls();
        }

        public override void Release()
        {
            base.Release();
            // Closes any overlay owned by this view before tearing down the document.
            TORVALIX.Windows.Views.RegionView.HideOverlay(this);

            ApplicationModel.Current.ViewSizesToApplication = false;
            if (DocumentSource != null)
            {
                if (DocumentSource.DocumentSettings != null)
                {
                    // The annotation handler is detached before disposal so the disposed settings
                    // keep no reference to this view.
                    DocumentSource.DocumentSettings.Annotations.CollectionChanged -= Annotations_CollectionChanged;
                }

                try
                {
                    // Any exception from disposal is swallowed, so the rest of the teardown still
                    // runs.
                    DocumentSource.Dispose();
                }
                catch
                {
                }
                // Clearing the property also detaches the favorites handler through the
                // DocumentSource setter.
                DocumentSource = null;

                var p = ServiceLocator.Current.GetInstance<DocumentSourceProvider>();
                // Clears the shared provider so other view models cannot reach the disposed
                // document through it.
                p.DocumentSource = null;
            }

            if (_favoritesManager != null)
            {
                _favoritesManager.CollectionChanged -= FavoritesManagerCollectionChanged;
            }

            // Mirrors the constructor's subscriptions one for one.
            _eventAggregator.Unsubscribe<GoToAnchorMessage>(this);
            _eventAggregator.Unsubscribe<GoToPositionMessage>(this);
            _eventAggregator.Unsubscribe<SideBarChangedMessage>(this);
            _eventAggregator.Unsubscribe<SelectionChangedMessage>(this);
            _eventAggregator.Unsubscribe<SelectionCompletedMessage>(this);
            _eventAggregator.Unsubscribe<DocumentStructureReadyMessage>(this);
            _eventAggregator.Unsubscribe<PaginationInvalidatedMessage>(this);
            _eventAggregator.Unsubscribe<PaginationStartedMessage>(this);
            _eventAggregator.Unsubscribe<PartPaginatedMessage>(this);
            _eventAggregator.Unsubscribe<PartCacheOpenFailedMessage>(this);
            _eventAggregator.Unsubscribe<PartCacheErrorMessage>(this);
            _eventAggregator.Unsubscribe<InitialRenderingCompletedMessage>(this);
            _eventAggregator.Unsubscribe<ReadLogicMessage>(this);
            _eventAggregator.Unsubscribe<PlayMediaMessage>(this);
            _eventAggregator.Unsubscribe<ViewChangeMessage>(this);
            _eventAggregator.Unsubscribe<FocusMessage>(this);

            if (Application.Current.MainWindow != null)
            {
                // Restores the arrow cursor, in case the view was released while panning left a
                // hand cursor.
                Application.Current.MainWindow.Cursor = Cursors.Arrow;
            }
        }

        public override void OnCurrentStateChanged(string stateName)
        {
            base.OnCurrentStateChanged(stateName);

            // Delay the call to the TryToOpen function so the UI will have an opportunity to update
            // before we start the analysis and start displaying the content
            if (stateName == ViewStates.Reveal.ToString() && !_isRevealed)
            {
                // Marked before the delay so a second Reveal state cannot start another open.
                _isRevealed = true;
                // Opening waits one second, or no time when animations are off, so the reveal can
                // draw before loading begins.
                AnimationHelper.Delay(TimeSpan.FromSeconds((UiState.Instance.AnimationLevel == AnimationLevel.None) ? 0 : 1), () => TryToOpen());
            }
        }

        #region EventHandlers

        //----------------------------------------------------------------------
        // Messaging Event Sinks

        public void HandleEvent(GoToAnchorMessage publishedEvent)
        {
          // An empty anchor jumps to the start of the part.
          if (string.IsNullOrEmpty(publishedEvent.AnchorId))
          {
            CurrentPosition = new TextPosition(publishedEvent.PartIndex, 0, 0, 0);
          }
          else
          {
            // While the part's pagination is not known, the reader goes to the part's start now,
            // and the exact anchor is resolved when that part finishes paginating.
            if (_documentStructure == null 
              || !DocumentStructureHelper.IsPartPaginated(_documentStructure, publishedEvent.PartIndex))
            {
              CurrentPosition = new TextPosition(publishedEvent.PartIndex, 0, 0, 0);

              // We can't get the anchor position yet, save the positon until after paginating this part.
              _delayedGoToAnchorMessage = publishedEvent;
            }
            else
            {
              // Once paginated, the anchor maps to a position; an invalid result leaves the
              // current position unchanged.
              TextPosition position = _documentStructure.GetAnchorPosition(publishedEvent.PartIndex, publishedEvent.AnchorId);
              if (position.IsValid)
              {
                CurrentPosition = position;
              }
            }
          }
        }

        public void HandleEvent(GoToPositionMessage publishedEvent)
        {
            if (publishedEvent.TextPosition.IsValid)
            {
              // An explicit valid position overrides any anchor still waiting for pagination.
              _delayedGoToAnchorMessage = null;
              CurrentPosition = publishedEvent.TextPosition;
            }

            if (publishedEvent.IsSearchNavigation)
            {
                // Search navigation collapses the sidebar and gives the viewer focus so reading
                // can go on at the found text.
                SideBarExpandedState = ExpandedStates.Collapsed;
                if (_pageViewer != null)
                {
                    _pageViewer.Focus();
                }
            }
        }

        public void HandleEvent(SideBarChangedMessage publishedEvent)
        {
          if (publishedEvent.Expanded)
          {
              // The reading zone is shown before the state changes; the expanded state also closes
              // any overlay.
              UpdateVisualState(ControlsVisibility.Reading);
              SideBarExpandedState = ExpandedStates.Expanded;
          }
          else
          {
              SideBarExpandedState = ExpandedStates.Collapsed;
          }
        }
        public void HandleEvent(SelectionChangedMessage selectionChangedMessage)
        {
            // Stored for CopyCommand. Empty or whitespace-only text means the selection is gone,
            // so the context menu overlay is closed.
            _selectedText = selectionChangedMessage.Text;
            if(string.IsNullOrWhiteSpace(_selectedText))
                RegionView.HideOverlay(this);
        }

        public void HandleEvent(SelectionCompletedMessage selectionCompletedMessage)
        {
            // Only a selection that covers some text opens the context menu, placed at the
            // reported selection point.
            if (!selectionCompletedMessage.TextRange.IsDegenerate)
            {
                var contextMenu = new ContextMenuView(selectionCompletedMessage.TextRange, selectionCompletedMessage.Text, selectionCompletedMessage.SelectionPoint);
                RegionView.ShowOverlay(this, contextMenu);
            }
            
        }

        public void HandleEvent(DocumentStructureReadyMessage documentStructureReadyMessage)
        {
            // Everything that depends on pages waits for this structure; UpdatePageNumbers and the
            // property notifications below all read it.
            _documentStructure = documentStructureReadyMessage.DocumentStructure;

            // The page slider is shown only once every part has been paginated.
            if (DocumentStructureHelper.GetIsPaginationCompleted(_documentStructure))
            {
                NotifyStateChanged(PageSliderStates.ShowSlider);
            }

            // During opening, the saved favorites get fresh thumbnails for pages that have a page
            // index.
            if (IsOpening && DocumentSource.DocumentSettings != null)
            {
                // Update the thumbnail images.
                foreach (FavoriteEntry favorite in DocumentSource.DocumentSettings.Favorites)
                {
                    if (favorite.PageIndex != null)
                    {
                        favorite.ThumbnailImage = DocumentSource.DocumentAccess.GetThumbnail((int)favorite.PageIndex);
                    }
                }
            }
            // Recomputes page numbers starting from part 0, which covers the whole document.
            UpdatePageNumbers(0);
            
            NotifyPropertyChanged(() => PageCount);
            NotifyPropertyChanged(() => PageViewTypes);
            NotifyPropertyChanged(() => CurrentPageViewType);
            NotifyPropertyChanged(() => HasMultipleFormats);
            NotifyPropertyChanged(() => HasFlowFormatOptions);
            NotifyPropertyChanged(() => HasFixedFormatOptions);
            NotifyPropertyChanged(() => IsReadLogicAvailable);
            NotifyPropertyChanged(() => ViewSettingsTitle);
            NotifyPropertyChanged(() => ViewSettingsTitleIcon);
            NotifyPropertyChanged(() => DocumentDescription);

            // Audio load errors are reported after the structure is in place. An obsolete-format
            // error picks a message depending on whether the book was side-loaded, and any other
            // error uses the general audio message.
            var audioExtensions = _documentStructure.AudioExtensions;
            if (audioExtensions != null && audioExtensions.AudioLoadError != null)
            {
                string key = "reading_view_audio_load_error";
                MirevexFormatException mirevexEx = audioExtensions.AudioLoadError as MirevexFormatException;
                if (mirevexEx != null && mirevexEx.IsAudioDataObsolete)
                {
                    key = mirevexEx.IsSideLoaded ?
                        "reading_view_audio_load_error_obsolete_format_side_loaded" :
                        "reading_view_audio_load_error_obsolete_format";
                }
                // The alert is marshalled to the UI thread, since this message may arrive on
                // another thread.
                Execute.OnUIThread(() => MessageDialog.Alert(LocalizationHelper.GetLocalizedStringResource(key)));
            }
        }

        public void HandleEvent(PaginationInvalidatedMessage paginationInvalidatedMessage)
        {
            // Page numbers from the invalidated part onward are recomputed, and the description
            // label is refreshed with them.
            UpdatePageNumbers(paginationInvalidatedMessage.PartIndex);       
            NotifyPropertyChanged(() => DocumentDescription);
        }

        public void HandleEvent(PaginationStartedMessage paginationStartedMessage)
        {
            // The slider is hidden while any part paginates. The loading state is shown only when
            // the part being paginated holds the current position and the view is not already
            // loading.
            NotifyStateChanged(PageSliderStates.HideSlider);

            if (_documentStructure != null && 
                CurrentPosition.PartIndex == paginationStartedMessage.PartIndex &&
                CurrentState != "Loading")
            {
                NotifyStateChanged(LoadingStates.Show);
            }
        }

        public void HandleEvent(PartPaginatedMessage partPaginatedMessage)
        {
            // PageCount grows as parts finish, so it is re-raised for each finished part.
            NotifyPropertyChanged(() => PageCount);
            
            // Outside opening, finishing the current part ends the loading state shown by the
            // PaginationStarted handler; during opening, the InitialRenderingCompleted handler
            // hides it instead.
            if (!IsOpening && CurrentPosition.PartIndex == partPaginatedMessage.PartIndex)
            {
                NotifyStateChanged(LoadingStates.Hide);
            }

            if (DocumentStructureHelper.GetIsPaginationCompleted(_documentStructure))
            {
                NotifyStateChanged(PageSliderStates.ShowSlider);
            }

            UpdatePageNumbers(partPaginatedMessage.PartIndex);
            NotifyPropertyChanged(() => DocumentDescription);

            // A waiting anchor for this part is replayed now that the part is paginated, and then
            // cleared so it runs only once.
            if (_delayedGoToAnchorMessage != null && _delayedGoToAnchorMessage.PartIndex == partPaginatedMessage.PartIndex)
            {
              HandleEvent(_delayedGoToAnchorMessage);
              _delayedGoToAnchorMessage = null;
            }
        }

        public void HandleEvent(PartCacheOpenFailedMessage partCacheOpenFailedMessage)
        {
            // Failing to open a part cache is treated like a failed open of the book.
            ProcessOpenException(partCacheOpenFailedMessage.Error);
        }

        public void HandleEvent(PartCacheErrorMessage partCacheErrorMessage)
        {
            // A cache error is logged, then the user is alerted and sent back, both on the UI
            // thread.
            LogHelper.WriteToLog(partCacheErrorMessage.Error);
            Execute.OnUIThread(() =>
            {
                (Application.Current as IMirevexApplication).Alert(LocalizedStrings.Lookup("reading_general_error"));
                ApplicationModel.Current.Navigation.NavigateBack();
            });
        }

        public void HandleEvent(InitialRenderingCompletedMessage initialRenderingCompletedMessage)
        {
            if (IsOpening)
            {
                // Only the first rendering during opening hides the loading state and shows the
                // bookmark animation; later renderings do nothing here.
                NotifyStateChanged(LoadingStates.Hide);

                // BookmarkOut runs only when the restored position is past the first page of the
                // first part.
                if (CurrentPosition.PartIndex > 0 || DocumentStructureHelper.GetPageIndex(_documentStructure, CurrentPosition) > 0)
                {
                    NotifyStateChanged(BookmarkStates.BookmarkOut);
                }

                // Opening is over
                IsOpening = false;
            }
        }

        public void HandleEvent(ReadLogicMessage readLogicMessage)
        {
          // A guided zoom move closes any overlay, such as an open context menu.
          if (readLogicMessage.HasPositionChanged)
          {
            RegionView.HideOverlay(this);
          }
        }

        /// <summary>
        /// Called by _eventAggregator when a PlayMediaMessage is published.
        /// </summary>
        /// <param name="playMediaMessage">The message containing details required for playing the media.</param>
        public void HandleEvent(PlayMediaMessage playMediaMessage)
        {
            // The media helper reads the stream through the open document's access.
            var mediaHelper = new MediaHelper(playMediaMessage.MediaInfo, _documentSource.DocumentAccess);
            mediaHelper.Ready += (s, e) =>
            {
                // The player opens only if streaming was not cancelled and reported no error; the
                // helper is disposed and background processing resumed either way.
                if (!mediaHelper.Cancelled && mediaHelper.Error == null)
                {
                    var dialog = new MediaPlayerDialog
                    {
                        HasVideo = mediaHelper.HasVideo,
                        VideoSize = playMediaMessage.ScreenRect.Size,
                        Source = mediaHelper.MediaStreamUri
                    };
                    dialog.Show(playMediaMessage.ScreenRect, playMediaMessage.MediaInfo.PlayInPlace);
                }
                mediaHelper.Dispose();

                // Resume background parsing after we've started playing media
                PartCache.ResumeBackgroundProcessing();
            };
            // Pause background parsing before we start streaming media
            // NOTE: This will BLOCK until all parsing activity is paused,
            //       and should be called from a background thread!
            mediaHelper.StartMediaStreamServer();                        
        }

        /// <summary>
        /// Handles a ViewChangeMessage from a sidebar.
        /// </summary>
        /// <param name="viewChangeMessage">The message being handled.</param>
        public void HandleEvent(ViewChangeMessage viewChangeMessage)
        {
            // In a fixed-format book the size-constraint toggle switches between fitting width and height
            // and fitting width only. Otherwise it is ignored here.
            if(viewChangeMessage.ViewChangeAction == ViewChangeAction.ToggleSizeConstraint && HasFixedFormatOptions)
                SizeConstraint = SizeConstraint == SizeConstraint.FitWidthAndHeight ? SizeConstraint.FitWidth : SizeConstraint.FitWidthAndHeight;
        }

        /// <summary>
        /// Handle a FocusMessage and set page viewer focus if appropriate.
        /// </summary>
        /// <param name="message">The message to handle.</param>
        public void HandleEvent(FocusMessage message)
        {
            // Only a request naming PageViewer moves focus; a null message or any other element
            // name is ignored.
            if (message != null && message.ElementName == "PageViewer")
            {
                // Fix EFI 887 - Set page viewer focus after event loop completes so that focus does not get reset to a control that is in the 
                //  process of closing.
                Execute.EndOfMessageLoop(() =>
                {
                    if (_pageViewer != null)
                    {
                        _pageViewer.Focus();
                    }
                }); 
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the page numbers for any document structure dependent objects.
        /// </summary>
        private void UpdatePageNumbers(int modifiedPartIndex)
        {
          // Nothing is renumbered before the document structure exists.
          if (_documentStructure == null)
          {
            return;
          }

          if (DocumentSource.DocumentSettings != null)
          {
            // Annotations, favorites and the table of contents are renumbered from the modified
            // part onward.
            DocumentSource.DocumentSettings.Annotations.UpdatePageNumbers(_documentStructure, modifiedPartIndex);
            DocumentSource.DocumentSettings.Favorites.UpdatePageNumbers(_documentStructure, modifiedPartIndex);
          }
          if (_documentStructure.TableOfContents != null)
          {
              _documentStructure.TableOfContents.UpdatePageNumbers(_documentStructure, modifiedPartIndex);            
          }
        }

        /// <summary>
        /// Shows every control through UpdateVisualState, which does nothing while a popup is open.
        /// </summary>
        private void ShowAllControls()
        {
            UpdateVisualState(ControlsVisibility.All);
        }
        private void UpdateVisualState(ControlsVisibility visibility)
        {
            // Repeating the current state or having a popup open leaves everything unchanged,
            // including the timer.
            if (_controlsVisibility == visibility || IsPopupOpen)
                return;

            _controlsVisibility = visibility;

            // Each value maps to a named visual state; None falls to the default case and hides
            // all controls.
            switch (visibility)
            {
                case ControlsVisibility.All:
                    NotifyStateChanged("ShowAllControls");
                    break;
                case ControlsVisibility.Bottom:
                    NotifyStateChanged("ShowBottomControls");
                    break;
                case ControlsVisibility.Top:
                    NotifyStateChanged("ShowTopControls");
                    break;
                case ControlsVisibility.Center:
                    NotifyStateChanged("ShowCenterControls");
                    break;
                case ControlsVisibility.Reading:
                    NotifyStateChanged("ShowReadingControls");
                    break;
                default:
                    NotifyStateChanged("HideAllControls");
                    break;
            }

            // Only single zones start the hide timer; All and None stay until changed explicitly.
            if (visibility != ControlsVisibility.None && visibility != ControlsVisibility.All)
                _hideControlsTimer.Start();
        }

        private void TryToOpen()
        {
            // Controls are hidden before loading so they do not show over the opening content.
            HideControls();
            // Open the book on a background worker to avoid Transport blockages.
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork += ((sender, e) =>
            {
                try
                {
                    // IsOpening is set again so a retry after a license dialog is handled as a
                    // fresh open.
                    IsOpening = true;

                    // Opens the book from its file path and ISBN. The property is set first
                    // because the assignments below save into its document settings.
                    DocumentSource = new DocumentSource(Book.FilePath, Book.Isbn);

                    // Restore the last page object from preferences or catch any exceptions which may provide context for a common error.
                    CurrentPosition = DocumentSource.DocumentSettings.CurrentPosition;
                    // A book with no saved color scheme falls back to the default scheme name.
                    ColorSchemeName = DocumentSource.DocumentSettings.ColorSchemeName ?? ColorSchemes.DefaultColorSchemeName;

                    // A book with no saved font size takes the current rendering size, and that
                    // size is saved for next time.
                    if (DocumentSource.DocumentSettings.SelectedFontSize == null)
                    {
                        DocumentSource.DocumentSettings.SelectedFontSize = RenderingSettings.FontSize;
                    }
                    SelectedFontSize = (double)DocumentSource.DocumentSettings.SelectedFontSize;

                    // Layout precedence is accessible mode, then a required two-page spread, then
                    // single page for flow-capable books, then the saved layout. If none applies,
                    // the layout set in the constructor stays.
                    var xpsDocAccess = DocumentSource.DocumentAccess as XpsDocumentAccess;
                    if (UserSettings.Instance.EnableAccessibleMode)
                    {
                        PageLayout = PageLayout.Accessible;
                    }
                    else if (xpsDocAccess != null && xpsDocAccess.Metadata.TwoPageSpreadRequired)
                    {
                        PageLayout = PageLayout.TwoPageSpread;
                    }
                    else if (HasFlowFormatOptions)
                    {
                        PageLayout = PageLayout.SinglePage;
                    }
                    else if (DocumentSource.DocumentSettings.PageLayout != null)
                    {
                        PageLayout = (PageLayout)DocumentSource.DocumentSettings.PageLayout;
                    }

                    // Store the source in a DocumentSourceProvider so that ContextMenuViewModel
                    // can get to it to highlight selections based on it's current DocumentSettings.
                    var p = ServiceLocator.Current.GetInstance<DocumentSourceProvider>();
                    // Shared through the provider so other view models can reach the open
                    // document's settings.
                    p.DocumentSource = DocumentSource;

                    // New annotations get their page index and trigger a highlight refresh through
                    // this handler, which Release detaches.
                    DocumentSource.DocumentSettings.Annotations.CollectionChanged += Annotations_CollectionChanged;
                    DocumentSource.DocumentSettings.Book = Book;

                    NotifyPropertyChanged(() => PageCount);
                    NotifyPropertyChanged(() => CanBuy);

                }
                catch (Exception ex)
                {
                    // Any failure during opening goes to ProcessOpenException, which reports it
                    // and leaves the view.
                    ProcessOpenException(ex);
                }
                
            });

            // The open runs on a background worker, so the property setters above run off the UI
            // thread.
            bgw.RunWorkerAsync();
        }

        private void ProcessOpenException(Exception exception)
        {
            // The error is logged right away; the dialogs run on the UI thread.
            LogHelper.WriteToLog(exception);
            Execute.OnUIThread(() =>
            {
                if (exception is MirevexFormatException)
                {
                    // A format error shows its own message to the user.
                    MessageDialog.Alert(exception.Message);
                }
                else if (exception is LicenseMissingException)
                {
                    var dialog = new LicenseAcquisitionDialog(Book.Isbn, Book.Title);
                    var dialogResult = dialog.ShowDialog();
                    // When the license dialog is accepted, opening is retried and the view stays.
                    // A declined dialog falls through to navigating back.
                    if (dialogResult != null && dialogResult == true)
                    {
                        TryToOpen();
                        return;
                    }
                }
                else if (exception is MirevexFeatureException)
                {
                    // A feature error whose message has this prefix gets the unsupported-book
                    // alert. Otherwise, offline users get the no-internet alert, and online users
                    // are asked whether to check for updates.
                    if(exception.Message.StartsWith("DRMP"))
                        MessageDialog.Alert(LocalizedStrings.Lookup("reading_view_playready_book_unsupported"));
                    else if(!ConnectionHelper.IsConnected)
                        (Application.Current as IMirevexApplication).Alert(LocalizedStrings.Lookup("reading_view_feature_unsupported_nointernet"));
                    else
                    {
                        var result = MessageDialog.AlertYesNo(LocalizedStrings.Lookup("reading_view_feature_unsupported"));
                        if(result)
                            (Application.Current.MainWindow as IMirevexMainWindow).CheckForUpdates(true);
                    }
                }
                else if (Book.IsLocal && !Book.IsArchived)
                {
                    // This may be an invalid file type. Ask the user to delete the book if it is resident in the Documents folder.
                    bool deleteBook = MessageDialog.AlertYesNo(LocalizedStrings.Lookup("reading_page_invalid_file_type_delete_prompt"));

                    // A local, non-archived book that fails to open is disposed, and the user is
                    // offered its deletion, which is published as a library action.
                    if (DocumentSource != null)
                    {
                        DocumentSource.Dispose();
                    }

                    if (deleteBook)
                    {
                        _eventAggregator.Publish(new LibraryActionMessage(LibraryActions.DeleteBookSelection, Book));
                    }
                }
                else
                {
                    (Application.Current as IMirevexApplication).Alert(LocalizedStrings.Lookup("reading_open_failed"));
                }

                // Every path except a successful license retry ends by leaving the reading view.
                ApplicationModel.Current.Navigation.NavigateBack();
            });
        }

        private void Annotations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first new item is used. On removals or other changes this is null, and a
            // highlight refresh is still published with null.
            AnnotationInfo newAnnotation = e.NewItems != null && e.NewItems.Count > 0 ? e.NewItems[0] as AnnotationInfo : null;
            if (newAnnotation != null && _documentStructure != null)
            {
                // The new annotation's page index is filled in only when the structure is known.
                newAnnotation.PageIndex = DocumentStructureHelper.GetPageIndex(_documentStructure, newAnnotation.TextRange.Start);
            }

            _eventAggregator.Publish(new InvalidateHighlightMessage(newAnnotation));
        }

        private void HideControlsTimer_Tick(object sender, EventArgs e)
        {
            // After a popup closes, the visibility saved when it opened is restored first. The
            // flag is cleared so this happens once.
            if (_wasPopupJustClosed)
            {
                UpdateVisualState(_previousControlsVisibility);
            }
            _wasPopupJustClosed = false;

          // Controls stay while the left button is held, while a popup is open, while the mouse is
          // in the top or bottom band, while all controls are shown, or while the sidebar is
          // expanded.
          if (Mouse.LeftButton == MouseButtonState.Pressed || IsPopupOpen || IsInVerticalControlMargin || _controlsVisibility == ControlsVisibility.All 
             || SideBarExpandedState == ExpandedStates.Expanded)
          {
            return;
          }
            // The timer keeps ticking in these cases and checks again two seconds later.
            if (_controlsVisibility != ControlsVisibility.None)
            {
            HideControls();
            }
        }

        private void HideControls()
        {
            // The timer is stopped first so a pending tick cannot act on the state being cleared.
            _hideControlsTimer.Stop();

            // Closing every sidebar tab is published so the sidebar hides together with the
            // controls.
            _eventAggregator.Publish(new SideBarMessage(TORVALIX.Windows.Views.Reading.SideBar.SideBarTabs.None, false));
            UpdateVisualState(ControlsVisibility.None);
        }
                    
#endregion Methods here
    }

}
