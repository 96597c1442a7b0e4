/*
 * Turns a page view into an interactive reading surface. Mouse, right-click and keyboard input
 * become a word-based text selection held in two TextPosition fields, and the page draws
 * annotation highlights, that selection, an optional caret, hovered-link outlines and audio play
 * icons on each page. Every selection change goes through SetCurrentPositionFromSelection and
 * OnSelectionChanged, which keep CurrentPosition, the SelectionChanged event and the published
 * messages in step. Clicking a hot spot either publishes navigation, opens a web link, or pauses
 * background part-cache work while a MediaHelper prepares a stream for an in-place MediaControl,
 * which ArrangeOverride places over the hot spot. Aggregator subscriptions and the Exit handler
 * exist only between Loaded and Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Controls;
using TORVALIX.Data.Documents.Structure;
using TORVALIX.Data.Documents.Settings;
using TORVALIX.Configuration;
using TORVALIX.Mirevex.Windows.Views.Messaging;
using TORVALIX.Messaging;
using Microsoft.Practices.ServiceLocation;
using Microsoft.VisualBasic.MyServices;
using TORVALIX.Mirevex.Windows.Views.Reading.Accessibility;
using System.Windows.Media.Media3D;
using TORVALIX.Mirevex.Windows.Views.Reading.Controls;
using System.Diagnostics;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Viewer
{
    /// <summary>
    /// Listens for highlight-invalidation and add-selection messages and owns all selection state.
    /// PartCache, Transition, PageScale, LayoutScale and CurrentPosition are not declared here and
    /// are inherited from PageCanvasBase, along with the per-page RenderSelectionRegions callback
    /// that this class overrides.
    /// </summary>
    public class PageCanvas : PageCanvasBase, IEventSink<InvalidateHighlightMessage>, IEventSink<AddSelectionMessage>
    {
        /// <summary>
        /// Raised from OnSelectionChanged with EventArgs.Empty after every selection update,
        /// including updates that only collapse the selection onto the caret.
        /// </summary>
        public event EventHandler SelectionChanged;

        #region Member Variables
        /// <summary>
        /// Resolved once in the constructor through the service locator. It carries every outgoing
        /// message and the two subscriptions made on Loaded.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Translucent grey, alpha 96, drawn over the active selection. The static constructor
        /// freezes it, so all instances share it without copies.
        /// </summary>
        protected static readonly Brush activeSelectionBrush = new SolidColorBrush(Color.FromArgb(96, 96, 96, 96));
        /// <summary>
        /// Dashed outline for a hovered hyperlink. Its thickness is also used to shift the outline
        /// geometry by half a pen width so the stroke sits on whole pixels.
        /// </summary>
        protected static readonly Pen hoveredHyperlinkPen = new Pen(Brushes.Black, 1.0) { DashStyle = DashStyles.Dash };
        /// <summary>
        /// Faint white wash, alpha 64, laid over the whole rectangle of a hovered media hot spot.
        /// </summary>
        protected static readonly Brush hoveredMediaBrush = new SolidColorBrush(Color.FromArgb(64, 255, 255, 255));

        /// <summary>
        /// True while the mouse is captured for text selection. It takes the CaptureMouse result,
        /// so it stays false if capture fails. While it is true, OnKeyDown does not move the
        /// selection.
        /// </summary>
        private bool _isMouseSelecting = false;
        /// <summary>
        /// Set once the pointer passes the system drag distance during a mouse selection. From then
        /// on, later moves skip the threshold test in IsDrag.
        /// </summary>
        private bool _hasDragged = false;
        /// <summary>
        /// Anchor of the selection. Both ends start Invalid. Dragging or shift-clicking backwards
        /// can leave _selectionEnd before _selectionStart, so the range is not always in document
        /// order.
        /// </summary>
        private TextPosition _selectionStart = TextPosition.Invalid;
        /// <summary>
        /// Active end of the selection. It doubles as the caret: keyboard navigation starts from
        /// it, RenderCaret draws at it, and SetCurrentPositionFromSelection copies it into
        /// CurrentPosition.
        /// </summary>
        private TextPosition _selectionEnd = TextPosition.Invalid;
        /// <summary>
        /// Element-space point of the last left press or right click. PublishSelectionCompleted
        /// compares it with _selectionEndPosition to decide where the menu opens.
        /// </summary>
        private Point _selectionStartPosition;
        /// <summary>
        /// Element-space point of the last mouse-up that ended a selection, or of a right click
        /// that made a new selection.
        /// </summary>
        private Point _selectionEndPosition;
        /// <summary>
        /// Caret brush cache. RenderCaret replaces and freezes it only when
        /// RenderingSettings.Foreground differs from its color.
        /// </summary>
        private SolidColorBrush _caretBrush = Brushes.Black;
        /// <summary>
        /// Re-entrancy flag. While it is set, OnCurrentPositionChanged does not collapse the
        /// selection, because the position change came from the selection itself.
        /// </summary>
        private bool _isSettingCurrentPositionFromSelection;
        /// <summary>
        /// Hyperlink or media hot spot under the pointer, or null. It drives the Hand cursor, the
        /// outline and overlay drawing, and what a left mouse-up activates.
        /// </summary>
        private HotSpotInfo _hoveredHotSpotInfo = null;
        /// <summary>
        /// Pan origin in the parent's coordinates. It is moved to the current point after each pan
        /// step, so each delta is measured from the previous step.
        /// </summary>
        private Point _panStartPosition;
        /// <summary>
        /// Allows only one pan animation at a time. It is set before PanCanvas runs and cleared by
        /// the completion callback passed to it.
        /// </summary>
        private bool _isPanAnimInProgress = false;
        /// <summary>
        /// Brush from the "PlayIconBrush" resource, looked up on Loaded. It is null until then, or
        /// if the resource is not found.
        /// </summary>
        private Brush _playIconBrush = null;
        /// <summary>
        /// In-place media player. It is non-null only between CreateMediaControl and
        /// RemoveMediaControl, and while it is set ArrangeOverride reads _mediaHelper.
        /// </summary>
        private MediaControl _mediaControl = null;
        /// <summary>
        /// Helper that prepares the stream for the current in-place media. PlayMedia may keep,
        /// cancel or replace it. DisposeMediaHelper releases it on dismissal, on Unloaded and on
        /// application exit.
        /// </summary>
        private MediaHelper _mediaHelper = null;
        /// <summary>
        /// Backing store for the visual children. A transition visual is inserted at index 0, and a
        /// media control is appended after it so it is drawn on top.
        /// </summary>
        private VisualCollection _visualCollection;
        /// <summary>
        /// True only while the mouse is captured for panning in zoom. Mouse-up clears it before it
        /// checks _isMouseSelecting.
        /// </summary>
        private bool _isMouseUsedForPanning;
        /// <summary>
        /// Handed to PauseBackgroundProcessing and waited on right after, so PlayMedia blocks until
        /// that event is set. Being auto-reset, it is ready for the next pause.
        /// </summary>
        private readonly System.Threading.AutoResetEvent _partCachePaused = new System.Threading.AutoResetEvent(false);
        #endregion Member Variables

        /// <summary>
        /// Freezes the shared static brushes and pen so every instance can use them as immutable
        /// resources.
        /// </summary>
        static PageCanvas()
        {
            activeSelectionBrush.Freeze();
            hoveredHyperlinkPen.Freeze();
            hoveredMediaBrush.Freeze();
        }

        /// <summary>
        /// Scale from page coordinates to element pixels used by all drawing here. For example,
        /// PageScale 1.5 with LayoutScale 1.25 on a structure whose pagination changes gives 1.2.
        /// Otherwise PageScale is used as is.
        /// </summary>
        public double EffectivePageScale
        {
            get
            {
                double scale = PageScale;
                if ((this.PartCache != null) && this.PartCache.DocumentStructure.DoesPaginationChange)
                {
                    scale /= LayoutScale;
                }
                return scale;
            }
        }

        /// <summary>
        /// Null when there is no PartCache, so callers that pass it to helpers rely on a PartCache
        /// being present.
        /// </summary>
        internal IDocumentStructure DocumentStructure
        {
            get
            {
                if (this.PartCache == null)
                {
                    return null;
                }
                return this.PartCache.DocumentStructure;
            }
        }

        /// <summary>
        /// Children are registered on the VisualCollection. Subscriptions wait for Loaded so that
        /// an element that is never shown does not stay referenced by the aggregator or by
        /// Application.Exit.
        /// </summary>
        public PageCanvas()
        {
            _visualCollection = new VisualCollection(this);
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();

            // Resource lookup also happens here, since TryFindResource needs the element to be in
            // the tree.
            Loaded += (sender, e) =>
            {
                System.Windows.Application.Current.Exit += Application_Exit;
                _eventAggregator.Subscribe<InvalidateHighlightMessage>(this);
                _eventAggregator.Subscribe<AddSelectionMessage>(this);
                _playIconBrush = TryFindResource("PlayIconBrush") as Brush;
            };
            // Undoes everything Loaded set up, then tears down any media so no player or stream
            // survives the element leaving the tree.
            Unloaded += (sender, e) =>
                {
                    System.Windows.Application.Current.Exit -= Application_Exit;
                    _eventAggregator.Unsubscribe<InvalidateHighlightMessage>(this);
                    _eventAggregator.Unsubscribe<AddSelectionMessage>(this);
                    // A player still shown goes with its helper, as when it is dismissed, so the
                    // next arrange finds no control without media.
                    if (_mediaControl != null)
                    {
                        PartCache.ResumeBackgroundProcessing();
                        RemoveMediaControl();
                    }
                    DisposeMediaHelper();
                };
            // Lets the Focus call in OnMouseLeftButtonDown take keyboard focus, so OnKeyDown
            // receives navigation keys.
            Focusable = true;
        }

        #region Internal Methods
        /// <summary>
        /// Built fresh from the two fields each time, so it reflects any backward order the
        /// selection has.
        /// </summary>
        public TextRange GetSelectionTextRange()
        {
            return new TextRange(_selectionStart, _selectionEnd);
        }

        /// <summary>
        /// Spans from the very first position to the last position the structure reports, covering
        /// the whole document.
        /// </summary>
        public TextRange GetDocumentTextRange()
        {
            TextPosition start = new TextPosition(0, 0, 0, 0);
            TextPosition end = DocumentStructureHelper.GetLastPosition(DocumentStructure);
            return new TextRange(start, end);
        }

        /// <summary>
        /// Runs for every CurrentPosition change. Changes made by SetCurrentPositionFromSelection
        /// are skipped through the flag, so only outside moves collapse the selection onto the new
        /// position.
        /// </summary>
        protected override void OnCurrentPositionChanged()
        {
            if (!_isSettingCurrentPositionFromSelection)
            {
                // Keep the selection in sync with the new base.CurrentPosition
                _selectionStart = _selectionEnd = CurrentPosition;

                OnSelectionChanged();
            }
        }
        #endregion Internal Methods

        #region Overrides
        override protected System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new PageCanvasAutomationPeer(this);
        }

        /// <summary>
        /// Moves the annotation handler from the old document to the new one, so only the displayed
        /// document's highlight colors trigger repaints, and the old document keeps no reference to
        /// this canvas.
        /// </summary>
        protected override void OnDocumentSourcePropertyChanged(IDocumentSource oldDoc, IDocumentSource newDoc)
        {
            if ((oldDoc != null) && (oldDoc.DocumentSettings != null))
            {
                oldDoc.DocumentSettings.Annotations.ItemPropertyChanged -= Annotations_ItemPropertyChanged;
            }

            if ((newDoc != null) && (newDoc.DocumentSettings != null))
            {
                newDoc.DocumentSettings.Annotations.ItemPropertyChanged += Annotations_ItemPropertyChanged;
            }

            base.OnDocumentSourcePropertyChanged(oldDoc, newDoc);
        }

        /// <summary>
        /// Swaps the transition's visual in both the logical and the visual tree. Index 0 keeps it
        /// under any media control. A new measure and repaint happen only when something actually
        /// changed.
        /// </summary>
        protected override void TransitionChanged(ITransition oldTransition, ITransition newTransition)
        {
            bool changed = false;

            if ((oldTransition != null) && (oldTransition.VisualChild != null))
            {
                RemoveLogicalChild(oldTransition.VisualChild);
                _visualCollection.Remove(oldTransition.VisualChild);
                changed = true;
            }
            if ((newTransition != null) && (newTransition.VisualChild != null))
            {
                _visualCollection.Insert(0, newTransition.VisualChild);
                AddLogicalChild(newTransition.VisualChild);
                changed = true;
            }

            if (changed)
            {
                this.InvalidateMeasure();
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Only a changed annotation Color needs a repaint. Other property changes are ignored.
        /// </summary>
        void Annotations_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Color")
            {
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Three exclusive modes. A double click changes the view, a press while panning in zoom
        /// starts a pan, and any other press either arms a hot-spot activation or starts a word
        /// selection. The base handler runs in every case.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs args)
        {
            // Give the background the focus to start receiving key events
            this.Focus();

            // A double click does not select. PublishViewChange clears the selection and toggles
            // the zoom or size mode instead.
            if (args.ClickCount == 2)
            {
                this.PublishViewChange(args);
                args.Handled = true;
            }
            else if (IsPanningInZoom)
            {
                _isMouseUsedForPanning = this.CaptureMouse();
                args.Handled = true;
                // The origin is taken against the parent, the same frame OnMouseMove uses for the
                // pan delta.
                _panStartPosition = args.GetPosition((IInputElement)this.GetParentObject());
            }
            else
            {
                // The hover state is refreshed here as well, so a click on a hot spot is
                // recognised even when no mouse move came first.
                HotSpotInfo hotSpotInfo = this.GetHotSpotFromMouse(args);
                if (_hoveredHotSpotInfo != hotSpotInfo)
                {
                    _hoveredHotSpotInfo = hotSpotInfo;
                    this.Cursor = (_hoveredHotSpotInfo != null) ? Cursors.Hand : null;
                    this.InvalidateVisual();
                }

                _selectionStartPosition = args.GetPosition(this);

                // Shift extends only when there is already a valid anchor. With no anchor, a
                // shift-click acts like a plain click.
                bool shiftKeyDown = ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) && _selectionStart.IsValid;
                // On a hot spot, the selection collapses to a single position, so mouse-up finds
                // start equal to end and activates the hot spot. A drag in between moves the end
                // away and turns the gesture into a selection. Shift-click on a hot spot extends
                // the selection instead.
                if ((_hoveredHotSpotInfo != null) && !shiftKeyDown)
                {
                    _selectionStart = _selectionEnd = GetTextPositionFromMouse(args, false);
                    this.OnSelectionChanged();

                    _isMouseSelecting = this.CaptureMouse();
                    args.Handled = true;
                }
                else
                {
                    TextPosition textPosition = this.GetTextPositionFromMouse(args, false);
                    if (textPosition.IsValid)
                    {
                        // A plain click selects one word: from the clicked word's start to where
                        // MoveToNextWord lands.
                        DocumentNavigator navigator = new DocumentNavigator(DocumentStructure, textPosition);
                        navigator.MoveToNextWord();
                        TextPosition end = navigator.CurrentPosition;

                        if (shiftKeyDown)
                        {
                            // Shift-click at or after the anchor extends to the end of the clicked
                            // word. Before the anchor, it stops at the word's start.
                            _selectionEnd = (textPosition >= _selectionStart) ? end : textPosition;
                        }
                        else
                        {
                            _selectionStart = textPosition;
                            _selectionEnd = end;

                            // Only a fresh click announces the word for audio. Shift-extended
                            // selections do not.
                            _eventAggregator.Publish(new AudioWordSelectMessage(_selectionStart));
                        }

                        this.SetCurrentPositionFromSelection();
                        this.OnSelectionChanged();

                        _isMouseSelecting = this.CaptureMouse();
                        args.Handled = true;
                    }
                    else
                    {
                        // A press on no word, such as an image or margin, collapses the selection
                        // onto the caret.
                        this.ClearAllSelectionRegions();
                    }
                }
            }

            base.OnMouseLeftButtonDown(args);  
        }

        /// <summary>
        /// While panning, moves only feed PanCanvas. Otherwise a captured selection follows the
        /// pointer once it is a real drag, and the hover state is updated on every move.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs args)
        {
            if (IsPanningInZoom && _isMouseUsedForPanning)
            {
                if (!_isPanAnimInProgress)
                {
                    Point position = args.GetPosition((IInputElement)this.GetParentObject());
                    double dx = position.X - _panStartPosition.X;
                    double dy = position.Y - _panStartPosition.Y;
                    // 25.0 is five pixels squared. With dx 3 and dy 4 the sum is exactly 25, so
                    // nothing pans. With dx 4 and dy 4 the sum is 32, which starts a pan. Moves
                    // during a running animation are dropped, not queued.
                    if (dx * dx + dy * dy > 25.0)
                    {
                        Action completionAction = () =>
                        {
                            _isPanAnimInProgress = false;
                        };

                        _isPanAnimInProgress = true;
                        _panStartPosition = position;
                        this.PanCanvas(dx, dy, completionAction);
                    }
                }
            }
            else
            {
                if (_isMouseSelecting)
                {
                    if (_hasDragged || this.IsDrag(args))
                    {
                        _hasDragged = true;

                        // Closest-text search lets a drag into margins or gaps still snap to the
                        // nearest word instead of stalling.
                        TextPosition textPosition = this.GetTextPositionFromMouse(args, true);
                        if (textPosition.IsValid)
                        {
                            DocumentNavigator navigator = new DocumentNavigator(DocumentStructure, textPosition);
                            navigator.MoveToNextWord();
                            TextPosition end = navigator.CurrentPosition;

                            // Same ordering rule as shift-click: forward drags include the word
                            // under the pointer, and backward drags stop at its start.
                            _selectionEnd = (textPosition >= _selectionStart) ? end : textPosition;
                            // A hot-spot press over no text leaves an Invalid anchor. The first
                            // valid drag position then becomes the anchor.
                            if (_selectionStart.IsInvalid)
                            {
                                _selectionStart = _selectionEnd;
                            }
                            this.SetCurrentPositionFromSelection();
                            this.OnSelectionChanged();
                        }

                        args.Handled = true;
                    }
                }

                // Runs even while a selection is being dragged, so the cursor and highlight follow
                // whatever hot spot lies under the pointer.
                HotSpotInfo hotSpotInfo = this.GetHotSpotFromMouse(args);
                if (_hoveredHotSpotInfo != hotSpotInfo)
                {
                    _hoveredHotSpotInfo = hotSpotInfo;
                    this.Cursor = (_hoveredHotSpotInfo != null) ? Cursors.Hand : null;
                    this.InvalidateVisual();
                }
            }

            base.OnMouseMove(args);
        }

        /// <summary>
        /// Either axis alone beyond the system minimum drag distance counts, measured from the
        /// press point in element coordinates.
        /// </summary>
        private bool IsDrag(MouseEventArgs args)
        {
            Point position = args.GetPosition(this);
            return Math.Abs(position.X - _selectionStartPosition.X) > SystemParameters.MinimumHorizontalDragDistance ||
                   Math.Abs(position.Y - _selectionStartPosition.Y) > SystemParameters.MinimumVerticalDragDistance;
        }

        /// <summary>
        /// Returns null when the point maps to no page or there is no PartCache. Hyperlinks are
        /// scanned first, then media. The break leaves only the inner loop, so the last matching
        /// hot spot wins, and media beat links where they overlap.
        /// </summary>
        private HotSpotInfo GetHotSpotFromMouse(MouseEventArgs args)
        {
            HotSpotInfo hotSpotInfo = null;

            Point elementPoint = args.GetPosition(this);
            PageReference pageRef;
            Point pagePoint;
            if (Transition.ElementToPageCoordinates(elementPoint, out pageRef, out pagePoint) && (this.PartCache != null))
            {
                PartInfo partInfo = this.PartCache.DocumentStructure.GetPartInfo(pageRef.PartIndex);
                if (partInfo != null)
                {
                    var hotSpotInfos = partInfo.Hyperlinks.OfType<HotSpotInfo>().Concat(partInfo.Media.OfType<HotSpotInfo>());

                    foreach (var hotSpot in hotSpotInfos)
                    {
                        foreach (var location in hotSpot.Locations)
                        {
                            if (location.PageReference == pageRef)
                            {
                                if (location.Rectangle.Contains(pagePoint))
                                {
                                    hotSpotInfo = hotSpot;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return hotSpotInfo;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs args)
        {
            // Ending a pan releases capture and consumes the click. The selection state is not
            // touched.
            if (_isMouseUsedForPanning)
            {
                _isMouseUsedForPanning = false;
                this.ReleaseMouseCapture();
                args.Handled = true;
            }
            else if (_isMouseSelecting)
            {
                this.ReleaseMouseCapture();

                _selectionEndPosition = args.GetPosition(this);
                _isMouseSelecting = false;
                args.Handled = true;

                // Start equal to end means no drag extended the collapsed hot-spot selection, so
                // the release is treated as a click on that hot spot.
                if ((_hoveredHotSpotInfo != null) && (_selectionStart == _selectionEnd))
                {
                    HyperlinkInfo hyperlinkInfo = _hoveredHotSpotInfo as HyperlinkInfo;
                    if (hyperlinkInfo != null)
                    {
                        this.FollowHyperlink(hyperlinkInfo);
                    }
                    else
                    {
                        // GetHotSpotFromMouse only yields hyperlinks or media, so anything that is
                        // not a hyperlink is cast to MediaInfo.
                        MediaInfo mediaInfo = (MediaInfo)_hoveredHotSpotInfo;
                        this.PlayMedia(mediaInfo);
                    }
                }
                else if (this.GetSelectionTextRange().IsValid)
                {
                    this.PublishSelectionCompleted();
                }
            }

            base.OnMouseLeftButtonUp(args);
        }

        /// <summary>
        /// External links are opened only when the URL parses as absolute and uses http, https or
        /// mailto. Any other external link does nothing. Internal links publish a GoToAnchorMessage
        /// for the target part and anchor.
        /// </summary>
        private void FollowHyperlink(HyperlinkInfo hyperlinkInfo)
        {
            if (hyperlinkInfo.IsExternalLink)
            {
                Uri externalUri;
                if (Uri.TryCreate(hyperlinkInfo.ExternalUrl, UriKind.Absolute, out externalUri) && IsWebLink(externalUri))
                {
                    // Passes the absolute URI string to Process.Start.
                    System.Diagnostics.Process.Start(externalUri.AbsoluteUri);
                }
            }
            else
            {
                _eventAggregator.Publish(new GoToAnchorMessage(hyperlinkInfo.PartIndex, hyperlinkInfo.AnchorId));
            }
        }

        /// <summary>
        /// Compares the scheme against the framework's http, https and mailto constants. Uri
        /// reports schemes in lower case, so the comparison is exact.
        /// </summary>
        private static bool IsWebLink(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp ||
                   uri.Scheme == Uri.UriSchemeHttps ||
                   uri.Scheme == Uri.UriSchemeMailto;
        }

        /// <summary>
        /// Background part-cache work is paused and awaited before anything else. The first
        /// hot-spot location must map to element space at both corners. In-place media then get a
        /// helper and a player, while other media are published with their screen rectangle.
        /// </summary>
        private void PlayMedia(MediaInfo mediaInfo)
        {
            if (this.PartCache == null) return;

            PartCache.PauseBackgroundProcessing(_partCachePaused);
            _partCachePaused.WaitOne();

            // First throws if the media has no locations, so every media hot spot must carry at
            // least one.
            HotSpotLocation hotSpotLocation = mediaInfo.Locations.First();

            Point topLeft, bottomRight;
            if (Transition.PageToElementCoordinates(hotSpotLocation.PageReference, hotSpotLocation.Rectangle.TopLeft, out topLeft))
            {
                if (Transition.PageToElementCoordinates(hotSpotLocation.PageReference, hotSpotLocation.Rectangle.BottomRight, out bottomRight))
                {
                    if (mediaInfo.PlayInPlace)
                    {
                        // In-place playback first leaves guided zoom and stops reading aloud, so
                        // neither competes with the player.
                        ViewChangeMessage viewChange = new ViewChangeMessage(ViewChangeAction.ExitGuidedZoom, default(Point), 0);
                        _eventAggregator.Publish(viewChange);

                        _eventAggregator.Publish(new StopReadingMessage());

                        // Same media with a healthy helper means the player keeps going. Same
                        // media that was cancelled or failed, or different media, gets a new
                        // helper. A different media's file creation is cancelled first.
                        if (_mediaHelper != null)
                        {
                            // Check if MediaHelper is still being used, and MediaControl is either still playing or waiting
                            // for a new MediaStreamUri from MediaHelper.
                            if (_mediaHelper.MediaInfo == mediaInfo)
                            {
                                if (!_mediaHelper.Cancelled && (_mediaHelper.Error == null))
                                {
                                    // Allow MediaControl to keep playing
                                    return;
                                }
                            }
                            else
                            {
                                _mediaHelper.CancelFileCreation();
                            }
                            _mediaHelper = null;
                        }
                        _mediaHelper = new MediaHelper(mediaInfo, DocumentSource.DocumentAccess);
                        _mediaHelper.Ready += (sender, e) =>
                        {
                            // Ignore calls from MediaHelper other than the one we have instantiated
                            MediaHelper mh = (MediaHelper)sender;
                            // A replaced helper may still raise Ready. Only the current one may
                            // create the control, and a cancelled or failed one is dropped
                            // instead and the paused background processing resumes.
                            if (mh == _mediaHelper)
                            {
                                if (_mediaHelper.Cancelled)
                                {
                                    _mediaHelper = null;
                                    PartCache.ResumeBackgroundProcessing();
                                    return;
                                }

                                if (_mediaHelper.Error != null)
                                {
                                    _mediaHelper = null;
                                    PartCache.ResumeBackgroundProcessing();
                                    return;
                                }

                                // CreateMediaControl reads HasVideo and MediaStreamUri from the
                                // current helper, so it runs only after that helper reports Ready.
                                CreateMediaControl();
                            }
                        };
                        // Ready is subscribed before the server starts, so a Ready raised during
                        // StartMediaStreamServer still reaches the handler.
                        _mediaHelper.StartMediaStreamServer();
                    }
                    else
                    {
                        // The out-of-place player gets screen coordinates, since it lives outside
                        // this element's coordinate space.
                        Rect elementRect = new Rect(this.PointToScreen(topLeft), this.PointToScreen(bottomRight));
                        _eventAggregator.Publish(new PlayMediaMessage(mediaInfo, elementRect));
                    }
                }
            }
        }

        /// <summary>
        /// Any previous player is removed before the new one is built. Its mouse and key events are
        /// marked handled, so clicks and keys on the player never bubble up to start selections,
        /// activate hot spots or move the caret.
        /// </summary>
        private void CreateMediaControl()
        {
            RemoveMediaControl();

            _mediaControl = new MediaControl();
            _mediaControl.Style = TryFindResource("EmbeddedMediaControl") as Style;

            _mediaControl.MouseLeftButtonDown += (sender, e) => { e.Handled = true; };
            _mediaControl.MouseMove += (sender, e) => { e.Handled = true; };
            _mediaControl.MouseLeftButtonUp += (sender, e) => { e.Handled = true; };
            _mediaControl.MouseRightButtonDown += (sender, e) => { e.Handled = true; };
            _mediaControl.KeyDown += (sender, e) => { e.Handled = true; };

            _mediaControl.HasVideo = _mediaHelper.HasVideo;
            _mediaControl.Source = _mediaHelper.MediaStreamUri;
            _visualCollection.Add(_mediaControl);
            AddLogicalChild(_mediaControl);
            this.InvalidateMeasure();

            // A window-wide preview handler lets a click anywhere outside the player dismiss it.
            Window.GetWindow(this).PreviewMouseDown += Window_PreviewMouseDown;
        }

        /// <summary>
        /// PreviewMouseDown tunnels from the window down, so it sees every click before any element
        /// handles it. A click whose source is not inside this player resumes background
        /// processing, tears down the player and helper, and unhooks the handler.
        /// </summary>
        void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Visual visualClicked = e.OriginalSource as Visual;
            if ((_mediaControl != null) &&
                (visualClicked != null) &&
                (visualClicked.TryFindParent<MediaControl>() != _mediaControl) && 
                (this.PartCache != null))
            {
                PartCache.ResumeBackgroundProcessing();
                RemoveMediaControl();
                DisposeMediaHelper();

                Window.GetWindow(this).PreviewMouseDown -= Window_PreviewMouseDown;
            }
        }

        /// <summary>
        /// Stops playback before detaching the player from the logical and visual trees, then asks
        /// for a new measure so the layout drops it. Calling it with no player does nothing.
        /// </summary>
        private void RemoveMediaControl()
        {
            if (_mediaControl != null)
            {
                _mediaControl.Stop();
                RemoveLogicalChild(_mediaControl);
                _visualCollection.Remove(_mediaControl);
                _mediaControl = null;
                this.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Safe to call repeatedly: the null check makes later calls no-ops.
        /// </summary>
        private void DisposeMediaHelper()
        {
            if (_mediaHelper != null)
            {
                _mediaHelper.Dispose();
                _mediaHelper = null;
            }
        }

        /// <summary>
        /// Releases the media helper on application exit as well, since Unloaded may not run then.
        /// </summary>
        void Application_Exit(object sender, EventArgs e)
        {
            DisposeMediaHelper();
        }

        /// <summary>
        /// Navigation starts from _selectionEnd, the caret. Shift extends the selection. Ctrl+Home
        /// and Ctrl+End and the caption, header and heading jumps always collapse it. Keys are
        /// handled only when recognised, and without a PartCache nothing is handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs args)
        {
            if (PartCache != null)
            {
                if (this.PartCache.DocumentStructure != null)
                {
                    DocumentNavigator navigator = new DocumentNavigator(PartCache.DocumentStructure, _selectionEnd);
                    bool moved = false;
                    bool controlDown =  ((Keyboard.Modifiers & ModifierKeys.Control) != 0);
                    bool shiftDown = ((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
                    bool selecting = shiftDown;
                    bool? showCaretAtEndOfLine = null;
                    bool isKeyCommand = true;

                    switch (args.Key)
                    {
                        case Key.Left:
                            moved = controlDown ? navigator.MoveToPreviousWord() : navigator.MoveToPreviousCharacter();
                            break;
                        case Key.Right:
                            moved = controlDown ? navigator.MoveToNextWord() : navigator.MoveToNextCharacter();
                            break;
                        case Key.Up:
                            moved = controlDown ? navigator.MoveToPreviousParagraph() : navigator.MoveToClosestPositionInPreviousLine();
                            break;
                        case Key.Down:
                            moved = controlDown ? navigator.MoveToNextParagraph() : navigator.MoveToClosestPositionInNextLine();
                            break;
                        case Key.Home:
                            moved = controlDown ? navigator.MoveToStartOfDocument() : navigator.MoveToStartOfLine();
                            // Jumping to the document start or end collapses the selection even
                            // when Shift is held.
                            selecting = selecting && !controlDown;
                            // Recorded as false for Home and true for End, and handed to
                            // SetCurrentPositionFromSelection.
                            showCaretAtEndOfLine = false;
                            break;
                        case Key.End:
                            moved = controlDown ? navigator.MoveToEndOfDocument() : navigator.MoveToEndOfLine();
                            selecting = selecting && !controlDown;
                            showCaretAtEndOfLine = true;
                            break;
                        // Plain PageUp and PageDown are left unhandled, so they reach other
                        // handlers. Only the Ctrl forms move within the page.
                        case Key.PageUp:
                            if (controlDown)
                            {
                                moved = navigator.MoveToStartOfPage();
                            }
                            else
                            {
                                isKeyCommand = false;
                            }
                            break;
                        case Key.PageDown:
                            if (controlDown)
                            {
                                // Going to the next page and back one line lands on the last line
                                // of the current page. It fails when there is no next page.
                                moved = navigator.MoveToNextPage() && navigator.MoveToPreviousLine();
                            }
                            else
                            {
                                isKeyCommand = false;
                            }
                            break;
                        // Ctrl+C is left unhandled. C alone jumps to the next caption, and Shift+C
                        // to the previous one.
                        case Key.C:
                            if (controlDown)
                            {
                                isKeyCommand = false;
                            }
                            else
                            {
                                selecting = false;
                                moved = shiftDown ? navigator.MoveToPreviousSection(SectionTypes.Caption) : navigator.MoveToNextSection(SectionTypes.Caption);
                            }
                            break;
                        // H jumps between headers and Ctrl+H between headings. Shift reverses the
                        // direction in both cases.
                        case Key.H:
                            selecting = false;
                            if (!controlDown)
                            {
                                moved = shiftDown ? navigator.MoveToPreviousSection(SectionTypes.Header) : navigator.MoveToNextSection(SectionTypes.Header);
                            }
                            else
                            {
                                moved = shiftDown ? navigator.MoveToPreviousSection(SectionTypes.Heading) : navigator.MoveToNextSection(SectionTypes.Heading);
                            }
                            break;

                        // The context-menu key publishes the current selection the way a right
                        // click does, and counts as handled.
                        case Key.Apps:
                            this.PublishSelectionCompleted();
                            break;
                        default:
                            isKeyCommand = false;
                            break;
                    }

                    // While a mouse drag owns the selection, a key still runs its navigator but
                    // does not change the selection. Its handled state is kept.
                    if (!_isMouseSelecting)
                    {
                        // If not, we have moved the selection
                        if (moved)
                        {
                            _selectionEnd = navigator.CurrentPosition;
                            if (!selecting)
                            {
                                _selectionStart = _selectionEnd;
                            }
                            this.SetCurrentPositionFromSelection(showCaretAtEndOfLine);
                            this.OnSelectionChanged();
                        }
                    }
                    args.Handled = isKeyCommand;
                }
            }
            base.OnKeyDown(args);
        }

        /// <summary>
        /// A right click outside the current selection first selects the clicked word. Inside it,
        /// the selection is kept. In both cases the selection is then published for a menu, and
        /// clicks on no text fall through unhandled.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs args)
        {
            TextPosition textPosition = this.GetTextPositionFromMouse(args, false);
            if (textPosition.IsValid)
            {
                if (!this.GetSelectionTextRange().Contains(textPosition))
                {
                    // Both points are set to the click, so the menu opens where the user
                    // right-clicked.
                    _selectionEndPosition = _selectionStartPosition = args.GetPosition(this);

                    _selectionStart = textPosition;

                    DocumentNavigator navigator = new DocumentNavigator(DocumentStructure, textPosition);
                    navigator.MoveToNextWord();
                    _selectionEnd = navigator.CurrentPosition;

                    this.SetCurrentPositionFromSelection();
                    this.OnSelectionChanged();

                    _eventAggregator.Publish(new AudioWordSelectMessage(CurrentPosition));
                }

                this.PublishSelectionCompleted();
                args.Handled = true;
            }

            base.OnMouseRightButtonDown(args);
        }
        #endregion Overrides

        #region Message Publishing
        /// <summary>
        /// Sends the range, its text and a menu anchor. The anchor is whichever stored point lies
        /// higher, converted to window coordinates. For example, a start point at Y 300 and an end
        /// point at Y 120 put the menu at the end point.
        /// </summary>
        private void PublishSelectionCompleted()
        {
            if (this.PartCache != null)
            {
                TextRange textRange = this.GetSelectionTextRange();
                string text = DocumentStructureHelper.GetTextWithinTextRange(this.PartCache.DocumentStructure, textRange, -1, false);

                Point menuOpenPoint;
                if (_selectionStartPosition.Y > _selectionEndPosition.Y)
                {
                    menuOpenPoint = _selectionEndPosition;
                }
                else
                {
                    menuOpenPoint = _selectionStartPosition;
                }
                menuOpenPoint = this.TranslatePoint(menuOpenPoint, Window.GetWindow(this));

                _eventAggregator.Publish(new SelectionCompletedMessage(textRange, text, menuOpenPoint));
            }
        }

        /// <summary>
        /// Always clears the selection first. Shift with a double click toggles guided zoom around
        /// the clicked page point and its page number. Otherwise the size constraint is toggled,
        /// with page number -1 and a default point.
        /// </summary>
        private void PublishViewChange(MouseEventArgs args)
        {
            this.ClearAllSelectionRegions();

            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                Point position = args.GetPosition(this);
                PageReference pageRef;
                Point pagePosition;
                if (Transition.ElementToPageCoordinates(position, out pageRef, out pagePosition))
                {
                    int pageNumber = this.GetPageNumber(pageRef);
                    _eventAggregator.Publish(new ViewChangeMessage(ViewChangeAction.ToggleGuidedZoom, pagePosition, pageNumber));
                }
            }
            else
            {
                _eventAggregator.Publish(new ViewChangeMessage(ViewChangeAction.ToggleSizeConstraint, default(Point), -1));
            }
        }
        #endregion Message Publishing

        #region Helpers
        /// <summary>
        /// Maps the mouse to a page and scans that page's blocks and words, skipping image words. A
        /// word containing the point returns at once. With findClosestText, the nearest word found
        /// is returned instead. Without it, the result is Invalid unless a word is hit.
        /// </summary>
        private TextPosition GetTextPositionFromMouse(MouseEventArgs args, bool findClosestText)
        {
            Point elementPoint = args.GetPosition(this);
            PageReference pageRef;
            Point pagePoint;
            double minimumDistance = double.PositiveInfinity;
            TextPosition closestTextPosition = TextPosition.Invalid;

            if (Transition.ElementToPageCoordinates(elementPoint, out pageRef, out pagePoint) && (this.PartCache != null))
            {
                PageInfo pageInfo = DocumentStructureHelper.GetPageInfo(this.PartCache.DocumentStructure, pageRef);
                if (pageInfo != null)
                {
                    TextRange pageTextRange = pageInfo.TextRange;
                    if (pageTextRange.IsValid)
                    {
                        PartInfo partInfo = this.PartCache.DocumentStructure.GetPartInfo(pageInfo.TextRange.Start.PartIndex);
                        if (partInfo != null)
                        {
                            for (int blockIndex = pageInfo.TextRange.Start.BlockIndex; blockIndex <= pageInfo.TextRange.End.BlockIndex; blockIndex++)
                            {
                                BlockInfo blockInfo = partInfo.Blocks[blockIndex];
                                double blockDistance = GetDistance(pagePoint, blockInfo.BlockRect);
                                // A block is scanned when the point lies inside it. When searching
                                // for the closest text, a block nearer than the best word so far
                                // is also scanned.
                                if ((blockDistance == 0.0) || (findClosestText && (blockDistance < minimumDistance)))
                                {
                                    // Only the first and last blocks are clipped to the page's
                                    // word range. The end WordIndex is exclusive. Middle blocks
                                    // are scanned in full.
                                    int firstWord = blockIndex == pageInfo.TextRange.Start.BlockIndex ? pageInfo.TextRange.Start.WordIndex : 0;
                                    int lastWord = blockIndex == pageInfo.TextRange.End.BlockIndex ? pageInfo.TextRange.End.WordIndex : blockInfo.Words.Count;
                                    for (int wordIndex = firstWord; wordIndex < lastWord; wordIndex++)
                                    {
                                        WordInfo wordInfo = blockInfo.Words[wordIndex];
                                        if (!wordInfo.IsImage)
                                        {
                                            if (wordInfo.WordRect.Contains(pagePoint))
                                            {
                                                // We found a containing word, so return a TextPosition pointing at this word
                                                return new TextPosition(partInfo.PartIndex, blockIndex, wordIndex, 0);
                                            }

                                            if (findClosestText)
                                            {
                                                double wordDistance = GetDistance(pagePoint, wordInfo.WordRect);
                                                if (wordDistance < minimumDistance)
                                                {
                                                    minimumDistance = wordDistance;
                                                    closestTextPosition = new TextPosition(partInfo.PartIndex, blockIndex, wordIndex, 0);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // We didn't return a containing word, so return the closest word position
            return closestTextPosition;
        }

        /// <summary>
        /// Distance from a point to the nearest edge of a rectangle, zero inside it. With a
        /// rectangle from (10,10) to (20,20), point (23,14) gives 3 and point (25,26) gives √61 ≈
        /// 7.81. An empty rectangle gives infinity, so it is never a hit or a closest candidate.
        /// </summary>
        private static double GetDistance(Point point, Rect rect)
        {
            if (rect.IsEmpty) return double.PositiveInfinity;

            double x = Math.Max(0.0, Math.Max(rect.Left - point.X, point.X - rect.Right));
            double y = Math.Max(0.0, Math.Max(rect.Top - point.Y, point.Y - rect.Bottom));

            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Every selection change repaints, raises SelectionChanged, and, when there is a
        /// PartCache, publishes the selected text.
        /// </summary>
        private void OnSelectionChanged()
        {
            this.InvalidateVisual();
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, EventArgs.Empty);
            }
            if (this.PartCache != null)
            {
                TextRange textRange = this.GetSelectionTextRange();
                string text = DocumentStructureHelper.GetTextWithinTextRange(this.PartCache.DocumentStructure, textRange, -1, false);
                _eventAggregator.Publish(new SelectionChangedMessage(text));
            }
        }

        /// <summary>
        /// The base version only requests a repaint. Subclasses can override it.
        /// </summary>
        protected virtual void UpdateSelectionRegion(int selectedPageIndex, PointCollection points)
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Collapses the selection onto the current position and not to Invalid, so the caret stays
        /// where it was.
        /// </summary>
        protected virtual void ClearAllSelectionRegions()
        {
            _selectionStart = _selectionEnd = CurrentPosition;
            this.OnSelectionChanged();
        }

        /// <summary>
        /// Painted in stacking order: annotation highlights, then the active selection on top, then
        /// the caret in accessible mode only, then the hovered-link outline and the media overlays.
        /// With no document settings, nothing here is drawn, including the selection.
        /// </summary>
        protected override void RenderSelectionRegions(DrawingContext drawingContext, PageReference pageReference, Rect rect)
        {
            if (this.DocumentSource.DocumentSettings == null) return;

            foreach (AnnotationInfo annotation in this.DocumentSource.DocumentSettings.Annotations)
            {
                TextRange annotationTextRange = annotation.TextRange;
                if (annotationTextRange.IsValid)
                {
                    // Empty annotation ranges draw nothing. Each other annotation gets its own
                    // frozen brush in its color.
                    if (!annotation.TextRange.IsDegenerate)
                    {
                        SolidColorBrush brush = new SolidColorBrush(annotation.Color);
                        brush.Freeze();
                        this.RenderRegion(drawingContext, pageReference, annotation.TextRange, rect, brush);
                    }
                }
            }
            {
                TextRange textRange = this.GetSelectionTextRange();
                this.RenderRegion(drawingContext, pageReference, textRange, rect, activeSelectionBrush);

                // Paint the caret at the end of the selection
                if (UserSettings.Instance.EnableAccessibleMode)
                {
                    RenderCaret(drawingContext, pageReference, rect);
                }

                RenderHyperlinkOutline(drawingContext, pageReference, rect);

                RenderMediaOverlays(drawingContext, pageReference, rect);
            }
        }

        /// <summary>
        /// Outlines every location of the hovered hyperlink on this page. Each rectangle grows by 1
        /// on every side and then by one more unit. For example, 100×20 at (10,10) becomes 103×23
        /// at (9,9), before RegionManager scales and offsets it.
        /// </summary>
        private void RenderHyperlinkOutline(DrawingContext drawingContext, PageReference pageReference, Rect rect)
        {
            HyperlinkInfo hyperlinkInfo = _hoveredHotSpotInfo as HyperlinkInfo;
            if (hyperlinkInfo != null)
            {
                RegionManager regionManager = new RegionManager(EffectivePageScale, rect.Left, rect.Top);

                foreach (HotSpotLocation location in hyperlinkInfo.Locations)
                {
                    if (location.PageReference == pageReference)
                    {
                        Rect areaRect = location.Rectangle;
                        areaRect.Inflate(1.0, 1.0);
                        areaRect.Width += 1.0;
                        areaRect.Height += 1.0;

                        regionManager.Add(areaRect);
                    }
                }

                Geometry geometry = regionManager.GetGeometry();
                if (geometry != null)
                {
                    geometry.Transform = new TranslateTransform(-hoveredHyperlinkPen.Thickness / 2.0, -hoveredHyperlinkPen.Thickness / 2.0);
                    geometry.Freeze();
                    drawingContext.DrawGeometry(null, hoveredHyperlinkPen, geometry);
                }
            }
        }

        /// <summary>
        /// Two layers. A wash covers the hovered media's rectangles on this page. Then each audio
        /// media location gets a centred square play icon, drawn at 75% opacity unless it is the
        /// hovered one.
        /// </summary>
        private void RenderMediaOverlays(DrawingContext drawingContext, PageReference pageReference, Rect rect)
        {
            if (this.PartCache == null)
            {
                return;
            }

            MediaInfo hoveredMediaInfo = _hoveredHotSpotInfo as MediaInfo;
            if (hoveredMediaInfo != null)
            {
                foreach (HotSpotLocation location in hoveredMediaInfo.Locations)
                {
                    if (location.PageReference == pageReference)
                    {
                        Rect areaRect = location.Rectangle;
                        // Scale by EffectivePageScale and offset by the page's top-left, turning
                        // page coordinates into element pixels.
                        areaRect.Transform(new System.Windows.Media.Matrix(this.EffectivePageScale, 0, 0, this.EffectivePageScale, rect.Left, rect.Top));
                        drawingContext.DrawRectangle(hoveredMediaBrush, null, areaRect);
                    }
                }
            }

            {
                PartInfo partInfo = this.PartCache.DocumentStructure.GetPartInfo(pageReference.PartIndex);
                if (partInfo != null)
                {
                    foreach (MediaInfo media in partInfo.Media)
                    {
                        if (media.MediaType == MediaType.Audio)
                        {
                            foreach (HotSpotLocation location in media.Locations)
                            {
                                if (location.PageReference == pageReference)
                                {
                                    Rect areaRect = location.Rectangle;
                                    areaRect.Transform(new System.Windows.Media.Matrix(this.EffectivePageScale, 0, 0, this.EffectivePageScale, rect.Left, rect.Top));

                                    // The icon side is capped at 96 and at the shorter side of the
                                    // area. A 200×60 area gives a 60×60 icon, inset by 70
                                    // horizontally and 0 vertically.
                                    double side = Math.Min(96.0, Math.Min(areaRect.Width, areaRect.Height));
                                    Rect iconRect = new Rect(areaRect.X + (areaRect.Width - side) / 2,
                                                             areaRect.Y + (areaRect.Height - side) / 2,
                                                             side,
                                                             side);
                                    if (media != hoveredMediaInfo)
                                    {
                                        // The opacity push is paired with the Pop below, so it
                                        // affects only this icon.
                                        drawingContext.PushOpacity(0.75);
                                    }
                                    drawingContext.DrawRectangle(this._playIconBrush, null, iconRect);
                                    if (media != hoveredMediaInfo)
                                    {
                                        drawingContext.Pop();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Highlights the part of a range that lies on one page. The range is intersected with the
        /// page's text first. Each non-image word rectangle is added to RegionManager, with the
        /// first and last words trimmed at character positions, and the merged geometry is filled
        /// once.
        /// </summary>
        private void RenderRegion(DrawingContext drawingContext, PageReference pageReference, TextRange textRange, Rect rect, Brush brush)
        {
            if (this.PartCache == null)
            {
                return;
            }

            TextRange bodyTextRange = DocumentStructureHelper.GetTextRangeForPage(this.PartCache.DocumentStructure, pageReference);
            textRange = TextRange.Intersection(textRange, bodyTextRange);
            if (textRange.IsInvalid) return;

            RegionManager regionManager = new RegionManager(this.EffectivePageScale, rect.Left, rect.Top);

            foreach (TextPosition position in DocumentStructureHelper.GetWordPositions(this.PartCache.DocumentStructure, textRange))
            {
                WordInfo wordInfo = DocumentStructureHelper.GetWordInfo(this.PartCache.DocumentStructure, position);
                Rect wordRect = (wordInfo == null) ? Rect.Empty : wordInfo.WordRect;
                if ((wordInfo != null) && !wordInfo.IsImage && !wordRect.IsEmpty)
                {
                    // Highlight character by character for selection start/end
                    if (position.PartIndex == textRange.End.PartIndex &&
                        position.BlockIndex == textRange.End.BlockIndex &&
                        position.WordIndex == textRange.End.WordIndex)
                    {
                        if (textRange.End.CharacterIndex < wordInfo.WordLength)
                        {
                            // The end word is cut at the x of End.CharacterIndex. An index at or
                            // past the word length keeps the whole word.
                            wordRect.Width = wordInfo.GetHorizontalPosition(textRange.End.CharacterIndex) - wordRect.X;
                        }
                    }

                    if (position.PartIndex == textRange.Start.PartIndex &&
                        position.BlockIndex == textRange.Start.BlockIndex &&
                        position.WordIndex == textRange.Start.WordIndex)
                    {
                        // The start word is trimmed after the end trim. A one-word range with X
                        // 50, width 40, end x 80 and start x 60 first gets width 30, then width 20
                        // at X 60, which covers 60 to 80.
                        if (textRange.Start.CharacterIndex > 0)
                        {
                            double x = wordInfo.GetHorizontalPosition(textRange.Start.CharacterIndex);
                            wordRect.Width -= x - wordRect.X;
                            wordRect.X = x;
                        }
                    }

                    regionManager.Add(wordRect);
                }
            }

            {
                Geometry geometry = regionManager.GetGeometry();
                if (geometry != null)
                {
                    geometry.Freeze();
                    drawingContext.DrawGeometry(brush, null, geometry);
                }
            }
        }

        /// <summary>
        /// Draws the caret only on the page that contains _selectionEnd. It is a 2-pixel bar
        /// spanning the word's height, one page unit left of the character's x, rounded to whole
        /// pixels, with a small triangle at each end.
        /// </summary>
        private void RenderCaret(DrawingContext drawingContext, PageReference pageReference, Rect rect)
        {
            TextPosition caretPosition = this._selectionEnd;
            if (caretPosition.IsValid && caretPosition.IsValid)
            {
                if (DocumentStructureHelper.GetTextRangeForPage(DocumentStructure, pageReference).Contains(caretPosition))
                {
                    WordInfo caretWordInfo = DocumentStructureHelper.GetWordInfo(DocumentStructure, caretPosition);
                    if (caretWordInfo != null)
                    {
                        Rect wordRect = caretWordInfo.WordRect;
                        double top = Math.Round(this.EffectivePageScale * wordRect.Top + rect.Top);
                        double bottom = Math.Round(this.EffectivePageScale * wordRect.Bottom + rect.Top);
                        double x = Math.Round(this.EffectivePageScale * (caretWordInfo.GetHorizontalPosition(caretPosition.CharacterIndex) - 1.0) + rect.Left);

                        // A block whose only word is an image caps the caret at 1.5 font sizes
                        // above the bottom. With scale 1, font 12, top 300 and bottom 500, top
                        // becomes max(300, 482) = 482.
                        if (caretWordInfo.IsImage && (caretPosition.WordIndex == 0) && (DocumentStructureHelper.GetBlockInfo(DocumentStructure, caretPosition).Words.Count == 1))
                        {
                            top = Math.Max(top, Math.Round(bottom - this.EffectivePageScale * RenderingSettings.FontSize * 1.5));
                        }

                        if (_caretBrush.Color != RenderingSettings.Foreground)
                        {
                            _caretBrush = new SolidColorBrush(RenderingSettings.Foreground);
                            _caretBrush.Freeze();
                        }

                        // Draw and fill in the triangle edges at the start and end of the caret
                        var topGeometry = CreateTriangleGeometry(new Point(x, top), new Vector(-3, -2), new Vector(5, -2), new Vector(1, 2));
                        var bottomGeometry = CreateTriangleGeometry(new Point(x, bottom), new Vector(-3, 2), new Vector(5, 2), new Vector(1, -2));
                        // Math.Max keeps the height non-negative, because Rect rejects negative
                        // sizes.
                        drawingContext.DrawRectangle(_caretBrush, null, new Rect(x, top, 2, Math.Max(0, bottom - top)));
                        drawingContext.DrawGeometry(_caretBrush, null, topGeometry);
                        drawingContext.DrawGeometry(_caretBrush, null, bottomGeometry);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one closed, filled triangle from three offsets around an origin and freezes it,
        /// since each geometry is drawn once and never changed.
        /// </summary>
        private static Geometry CreateTriangleGeometry(Point origin, Vector v1, Vector v2, Vector v3)
        {
            StreamGeometry streamGeometry = new StreamGeometry();

            using (StreamGeometryContext context = streamGeometry.Open())
            {
                context.BeginFigure(origin + v1, true, true);
                context.PolyLineTo(new List<Point> { origin + v2, origin + v3 }, true, false);
                context.Close();
            }

            streamGeometry.Freeze();

            return streamGeometry;
        }

        /// <summary>
        /// An annotation with a visible color, alpha above 0, collapses the selection onto the
        /// caret. Any other message only refreshes and republishes the current selection.
        /// </summary>
        public void HandleEvent(InvalidateHighlightMessage publishedEvent)
        {
            if ((publishedEvent.Annotation != null) && (publishedEvent.Annotation.Color.A > 0))
            {
                this.ClearAllSelectionRegions();
            }
            else
            {
                this.OnSelectionChanged();
            }
        }
        #endregion Helpers

        /// <summary>
        /// Applies a selection sent by another part of the program through the same path as Select.
        /// </summary>
        public void HandleEvent(AddSelectionMessage publishedEvent)
        {
            Select(publishedEvent.Selection);
        }

        #region Public Methods
        /// <summary>
        /// Invalid ranges are ignored and the current selection is kept. A valid range also moves
        /// the caret to its end.
        /// </summary>
        public void Select(TextRange textRange)
        {
            if (textRange.IsValid)
            {
                _selectionStart = textRange.Start;
                _selectionEnd = textRange.End;

                this.SetCurrentPositionFromSelection();

                this.OnSelectionChanged();
            }
        }
        #endregion Public Methods

        /// <summary>
        /// Copies the selection end into CurrentPosition under the flag, so
        /// OnCurrentPositionChanged does not collapse the selection it came from. An Invalid end
        /// leaves CurrentPosition unchanged.
        /// </summary>
        private void SetCurrentPositionFromSelection(bool? showCaretAtEndOfLine = null)
        {
            if (_selectionEnd.IsValid)
            {
                _isSettingCurrentPositionFromSelection = true;
                this.CurrentPosition = _selectionEnd;
                _isSettingCurrentPositionFromSelection = false;
            }
        }

        #region Visuals
        /// <summary>
        /// Children come only from _visualCollection: the transition visual and any media control.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return _visualCollection.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visualCollection[index];
        }

        /// <summary>
        /// Each UIElement child is measured with the full available size, but the desired size
        /// comes from the base alone.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size desiredSize = base.MeasureOverride(availableSize);

            foreach (UIElement element in _visualCollection.OfType<UIElement>())
            {
                element.Measure(availableSize);
            }

            return desiredSize;
        }

        /// <summary>
        /// The media player is placed over its hot spot's element rectangle, or at an empty
        /// rectangle if either corner fails to map. Its inner media element is sized to the
        /// player's explicit Width and Height, and a Viewport3DVisual gets the whole arranged size.
        /// _mediaHelper must be set whenever the player is in the collection.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = base.ArrangeOverride(finalSize);

            foreach (Visual visual in _visualCollection)
            {
                if (visual == _mediaControl)
                {
                    Rect areaRect = new Rect();
                    HotSpotLocation hotSpotLocation = _mediaHelper.MediaInfo.Locations.First();

                    Point topLeft, bottomRight;
                    if (Transition.PageToElementCoordinates(hotSpotLocation.PageReference, hotSpotLocation.Rectangle.TopLeft, out topLeft))
                    {
                        if (Transition.PageToElementCoordinates(hotSpotLocation.PageReference, hotSpotLocation.Rectangle.BottomRight, out bottomRight))
                        {
                            areaRect = new Rect(topLeft, bottomRight);
                        }
                    }

                    _mediaControl.Arrange(areaRect);
                    _mediaControl.mediaElement.Height = _mediaControl.Height;
                    _mediaControl.mediaElement.Width = _mediaControl.Width;
                }
                else
                {
                    Viewport3DVisual viewportVisual = visual as Viewport3DVisual;
                    if (viewportVisual != null)
                    {
                        viewportVisual.Viewport = new Rect(size);
                    }
                }
            }

            return size;
        }
        #endregion Visuals
    }
}
