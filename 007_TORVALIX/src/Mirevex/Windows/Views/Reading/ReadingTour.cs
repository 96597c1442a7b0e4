/*
 * Runs a guided tour over named parts of a reading view: a spotlight border is dimmed around one
 * element at a time by centering and sizing its radial opacity mask on it, and a popup next to
 * that element shows the slide's title, description and optional icon. The constructor picks one
 * of two slide queues from the view model's HasFixedFormatOptions. Start waits half a second,
 * forces all controls visible and wires mouse, key, size and window handlers, then shows the first
 * slide. Each advance dequeues the next slide into _currentItem and ProcessSlide redraws it. End
 * runs on an empty queue, Escape or the close button; it unhooks everything and clears _view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TORVALIX.Windows.Media.Animation;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using TORVALIX.Globalization;
using TORVALIX.Configuration;
using System.Printing;
namespace TORVALIX.Mirevex.Windows.Views.Reading {
    /// <summary>
    /// Defines a tour of the reading surfaces
    /// </summary>
    internal class ReadingTour {
        #region TourInfo Class
        /// <summary>
        /// One slide: the template child to highlight, the popup text, where the popup sits
        /// relative to that child, optional fixed spotlight radii and an optional icon.
        /// </summary>
        class TourInfo {
            /// <summary>
            /// Passed to GetTemplateChild in ProcessSlide to find both the spotlight target and the
            /// popup's PlacementTarget; ShowNextTourSlide also compares it to skip the
            /// view-settings slide in accessible mode.
            /// </summary>
            public string XamlElementName { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public PlacementMode Placement { get; set; }
            /// <summary>
            /// Copied to the popup as HorizontalOffset (X) and VerticalOffset (Y), applied on top
            /// of Placement.
            /// </summary>
            public Point Offset { get; set; }
            /// <summary>
            /// Brush radii are relative values, not pixels. Zero keeps the radius ProcessSlide
            /// computed from the element's size, and any other value replaces it. The 0.00001 used
            /// on the centered intro and closing slides shrinks the ellipse to almost a point.
            /// </summary>
            public double OverrideRadiusY { get; set; }
            public double OverrideRadiusX { get; set; }
            /// <summary>
            /// When set, ProcessSlide shows this image and indents the title 35 pixels to make room
            /// for it; when null the icon is collapsed.
            /// </summary>
            public ImageSource Icon { get; set; }
        }
        #endregion
        #region Fields
        /// <summary>
        /// Set by the constructor and cleared by End. The delayed callbacks in Start test it for
        /// null, so they do nothing once the tour has ended.
        /// </summary>
        private ReadingView _view;
        /// <summary>
        /// Null until the first slide is dequeued, so OnSizeChanged and OnWindowActivated do
        /// nothing before the tour has shown anything.
        /// </summary>
        private TourInfo _currentItem;
        /// <summary>
        /// Refers to one of the two queues below, not to a copy. Dequeuing consumes it and slides
        /// are not put back, so a second Start on the same instance finds it empty.
        /// </summary>
        private Queue<TourInfo> _tour;
        /// <summary>
        /// Starts at MinValue, so the one-second click filter in OnPreviewMouseLeftButtonUp passes
        /// every click until the window has been activated during a slide.
        /// </summary>
        private DateTime _activated = DateTime.MinValue;
        #endregion
        #region Tour Info
        /// <summary>
        /// Seven slides for reflowable content. Field initializers run per instance, so each tour
        /// builds its own queue and looks up the localized strings when it is created. The first
        /// and last slides center on pageViewer with tiny radii.
        /// </summary>
        private Queue<TourInfo> _tourForFlow = new Queue<TourInfo>(new List<TourInfo>{
            new TourInfo{
                XamlElementName = "pageViewer",
                Title = LocalizedStrings.Lookup("reading_tour_flowstart_title"),
                Description = LocalizedStrings.Lookup("reading_tour_flowstart_description"),
                Placement = PlacementMode.Center,
                Offset = new Point(0, 0),
                OverrideRadiusY = 0.00001,
                OverrideRadiusX = 0.00001,
                Icon = new BitmapImage(new Uri("/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/adjustable_text.png", UriKind.RelativeOrAbsolute))
                },
            new TourInfo{
                XamlElementName = "ViewSettingsPopupButton",
                Title = LocalizedStrings.Lookup("reading_tour_flowtext_title"),
                Description = LocalizedStrings.Lookup("reading_tour_flowtext_description"),
                Placement = PlacementMode.Bottom,
                Offset = new Point(-270, 30)},
            new TourInfo{
                XamlElementName = "PlayButton",
                Title = LocalizedStrings.Lookup("reading_tour_audio_title"),
                Description = LocalizedStrings.Lookup("reading_tour_audio_description"),
                Placement = PlacementMode.Bottom,
                Offset = new Point(-270, 30)},
            new TourInfo{
                XamlElementName = "TourSideBarFrame",
                Title = LocalizedStrings.Lookup("reading_tour_sidebar_title"),
                Description = LocalizedStrings.Lookup("reading_tour_sidebar_description"),
                Placement = PlacementMode.Right,
                Offset = new Point(50, 0)},
            new TourInfo{
                XamlElementName = "BookmarkRight",
                Title = LocalizedStrings.Lookup("reading_tour_favorite_title"),
                Description = LocalizedStrings.Lookup("reading_tour_favorite_description"),
                Placement = PlacementMode.Top,
                Offset = new Point(-390, 0),
                OverrideRadiusY = 0.1,
                OverrideRadiusX = 0.07
                },
            new TourInfo{
                XamlElementName = "pageRight",
                Title = LocalizedStrings.Lookup("reading_tour_next_title"),
                Description = LocalizedStrings.Lookup("reading_tour_next_description"),
                Placement = PlacementMode.Left,
                Offset = new Point(-30, 0)},
            new TourInfo{
                XamlElementName = "pageViewer",
                Title = LocalizedStrings.Lookup("reading_tour_controls_title"),
                Description = LocalizedStrings.Lookup("reading_tour_controls_description"),
                Placement = PlacementMode.Center,
                Offset = new Point(0, 0),
                OverrideRadiusY = 0.00001,
                OverrideRadiusX = 0.00001},
            });
        /// <summary>
        /// Nine slides for fixed-format content. This has a different intro and adds zoom and
        /// read-logic slides. The view-settings, audio, sidebar, favorite, next-page and closing
        /// slides use the same element names as the flow tour. The view-settings slide has its own
        /// text keys.
        /// </summary>
        private Queue<TourInfo> _tourForFixed = new Queue<TourInfo>(new List<TourInfo>{
            new TourInfo{
                XamlElementName = "pageViewer",
                Title = LocalizedStrings.Lookup("reading_tour_fixedstart_title"),
                Description = LocalizedStrings.Lookup("reading_tour_fixedstart_description"),
                Placement = PlacementMode.Center,
                Offset = new Point(0, 0),
                OverrideRadiusY = 0.00001,
                OverrideRadiusX = 0.00001,
                Icon = new BitmapImage(new Uri("/Midezo.Themes;component/Arcadia/Images/Shared/FeaturesIcons/original.png", UriKind.RelativeOrAbsolute))
                },
            new TourInfo{
                XamlElementName = "ZoomPlusButton",
                Title = LocalizedStrings.Lookup("reading_tour_zoom_title"),
                Description = LocalizedStrings.Lookup("reading_tour_zoom_description"),
                Placement = PlacementMode.Bottom,
                Offset = new Point(-270, 30)},
            new TourInfo{
                XamlElementName = "ViewSettingsPopupButton",
                Title = LocalizedStrings.Lookup("reading_tour_fixedtext_title"),
                Description = LocalizedStrings.Lookup("reading_tour_fixedtext_description"),
                Placement = PlacementMode.Bottom,
                Offset = new Point(-270, 30)},
            new TourInfo{
                XamlElementName = "ReadLogicButton",
                Title = LocalizedStrings.Lookup("reading_tour_readlogic_title"),
                Description = LocalizedStrings.Lookup("reading_tour_readlogic_description"),
                Placement = PlacementMode.Bottom,
                Offset = new Point(-270, 30)},
            new TourInfo{
                XamlElementName = "PlayButton",
                Title = LocalizedStrings.Lookup("reading_tour_audio_title"),
                Description = LocalizedStrings.Lookup("reading_tour_audio_description"),
                Placement = PlacementMode.Bottom,
                Offset = new Point(-270, 30)},
            new TourInfo{
                XamlElementName = "TourSideBarFrame",
                Title = LocalizedStrings.Lookup("reading_tour_sidebar_title"),
                Description = LocalizedStrings.Lookup("reading_tour_sidebar_description"),
                Placement = PlacementMode.Right,
                Offset = new Point(50, 0)},
            new TourInfo{
                XamlElementName = "BookmarkRight",
                Title = LocalizedStrings.Lookup("reading_tour_favorite_title"),
                Description = LocalizedStrings.Lookup("reading_tour_favorite_description"),
                Placement = PlacementMode.Top,
                Offset = new Point(-390, 0),
                OverrideRadiusY = 0.1,
                OverrideRadiusX = 0.07
                },
            new TourInfo{
                XamlElementName = "pageRight",
                Title = LocalizedStrings.Lookup("reading_tour_next_title"),
                Description = LocalizedStrings.Lookup("reading_tour_next_description"),
                Placement = PlacementMode.Left,
                Offset = new Point(-30, 0)},
            new TourInfo{
                XamlElementName = "pageViewer",
                Title = LocalizedStrings.Lookup("reading_tour_controls_title"),
                Description = LocalizedStrings.Lookup("reading_tour_controls_description"),
                Placement = PlacementMode.Center,
                Offset = new Point(0, 0),
                OverrideRadiusY = 0.00001,
                OverrideRadiusX = 0.00001},
            });
        #endregion
        #region Method
        /// <summary>
        /// Constructor
        /// </summary>
        public ReadingTour(ReadingView view) {
            // The view must stay alive for the whole tour, because every handler looks its
            // template parts up again through it.
            _view = view;
            // The view's DataContext must be a ReadingViewModel. The as-cast yields null for any
            // other type, and the property access then throws.
            if ((_view.DataContext as ReadingViewModel).HasFixedFormatOptions) {
                _tour = _tourForFixed;
            }
            else {
                _tour = _tourForFlow;
            }
        }
        /// <summary>
        /// Starts the tour
        /// </summary>
        public void Start() {
            // Add event handlers
            App.Current.MainWindow.Activated += new EventHandler(OnWindowActivated);
            // These are attached at once, while the rest of the setup waits half a second.
            // Deactivation closes the popup and activation reopens it.
            App.Current.MainWindow.Deactivated += new EventHandler(OnWindowDeactivated);
            // initialize the spotlight
            AnimationHelper.Delay(
                TimeSpan.FromSeconds(0.5),
                delegate() {
                    // End may run during the half-second wait and null _view, so the deferred
                    // setup is skipped in that case.
                    if (_view != null) {
                        // make sure all controls are up to take a screen-shot
                        _view.GoToVisualState("ShowAllControls");
                        (_view.DataContext as ReadingViewModel).IsMouseControlsTrackingDisabled = true;
                        // get the border
                        Border spotlight = _view.GetTemplateChild<Border>("SpotlightBorder");
                        // Without the spotlight border no slide is shown and no click or resize
                        // handling is wired, but the popup and close-button handlers below are
                        // still attached.
                        if (spotlight != null) {
                            // custom handlers
                            spotlight.PreviewMouseLeftButtonUp += 
                                new MouseButtonEventHandler(OnPreviewMouseLeftButtonUp);
                            // The mask's center and radii are fractions of the window size, so a
                            // resize must re-run ProcessSlide to keep the highlight on the
                            // element.
                            spotlight.SizeChanged += 
                                new SizeChangedEventHandler(OnSizeChanged);
                            // Start the first tour slide
                            ShowNextTourSlide();
                        }
                        // add evnent handlers for popup
                        Popup popup = _view.GetTemplateChild<Popup>("TourPopup");
                        // Clicks inside the popup advance to the next slide. Key presses in it are
                        // routed to OnPreviewKeyUp, where Enter advances and Escape ends the tour.
                        if (popup != null) {
                            popup.PreviewMouseLeftButtonUp +=
                                new MouseButtonEventHandler(OnPopupMouseLeftButtonUp);
                            popup.PreviewKeyUp += new KeyEventHandler(OnPreviewKeyUp);
                        }
                        // show the close button
                        Button closeButton = _view.GetTemplateChild<Button>("CloseTourButton");
                        // The close button is visible only while the tour runs; End collapses it
                        // again and detaches this handler.
                        if (closeButton != null) {
                            closeButton.Click += new RoutedEventHandler(OnCloseTourClicked);
                            closeButton.Visibility = Visibility.Visible;
                        }
                        // ShowAllControls is applied again at 0.5, 1 and 1.5 seconds after setup,
                        // so the controls stay shown during the first seconds of the tour. Each
                        // call checks _view in case End has already run.
                        AnimationHelper.Delay(TimeSpan.FromMilliseconds(500), delegate() {
                            if (_view != null)
                                _view.GoToVisualState("ShowAllControls");
                            });
                        AnimationHelper.Delay(TimeSpan.FromMilliseconds(1000), delegate() {
                            if (_view != null)
                                _view.GoToVisualState("ShowAllControls");
                        });
                        AnimationHelper.Delay(TimeSpan.FromMilliseconds(1500), delegate() {
                            if (_view != null)
                                _view.GoToVisualState("ShowAllControls");
                        });
                    }
                }
            );
        }
        #endregion
        #region Methods
        /// <summary>
        /// Ends the tour 
        /// </summary>
        public void End() {
            // first remove event handlers
            App.Current.MainWindow.Activated -= new EventHandler(OnWindowActivated);
            // Removing a new delegate instance still detaches the handler added in Start, because
            // delegate equality compares target and method.
            App.Current.MainWindow.Deactivated -= new EventHandler(OnWindowDeactivated);
            // re-enable mouse tracking of the controls
            (_view.DataContext as ReadingViewModel).IsMouseControlsTrackingDisabled = false;
            // hide the spotlight
            Border spotlight = _view.GetTemplateChild<Border>("SpotlightBorder");
            // The spotlight's handlers are detached before it fades, so a late click or resize
            // cannot advance or redraw a tour that has ended.
            if (spotlight != null) {
                spotlight.PreviewMouseLeftButtonUp -= 
                    new MouseButtonEventHandler(OnPreviewMouseLeftButtonUp);
                spotlight.SizeChanged -=
                    new SizeChangedEventHandler(OnSizeChanged);
                // first hide the popup if it is showing
                Popup popup = _view.GetTemplateChild<Popup>("TourPopup");
                // The popup is closed here, together with its handlers, because it can stay open
                // independently of the spotlight.
                if (popup != null) {
                    popup.PreviewMouseLeftButtonUp -=
                        new MouseButtonEventHandler(OnPopupMouseLeftButtonUp);
                    popup.PreviewKeyUp -= new KeyEventHandler(OnPreviewKeyUp);
                    popup.IsOpen = false;
                }
                // Fades the spotlight to opacity 0 over 300 ms. It is not collapsed, which differs
                // from ProcessSlide setting it to Visible.
                AnimationHelper.FadeOut(spotlight, 0, TimeSpan.FromMilliseconds(300));
            }
            // hide the close button
            Button closeButton = _view.GetTemplateChild<Button>("CloseTourButton");
            // Collapsing the button undoes the Visible set in Start.
            if (closeButton != null) {
                closeButton.Click -= new RoutedEventHandler(OnCloseTourClicked);
                closeButton.Visibility = Visibility.Collapsed;
            }
            // A null view marks the tour as ended for the pending delayed callbacks from Start.
            _view = null;
        }
        /// <summary>
        /// Handle size changed - position popup but don't open until last
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            // Before the first slide there is nothing to reposition.
            if (_currentItem != null) {
                Popup popup = _view.GetTemplateChild<Popup>("TourPopup");
                if (popup != null) {
                    // The popup is closed first so it is not left at the old position;
                    // ProcessSlide reopens it if the window is active.
                    popup.IsOpen = false;
                }
                // ProcessSlide is deferred to a separate delayed callback instead of running
                // inside the size-change event.
                AnimationHelper.Delay(TimeSpan.FromMilliseconds(1), delegate() {
                    ProcessSlide();
                });
            }
        }
        /// <summary>
        /// Close tour button
        /// </summary>
        private void OnCloseTourClicked(object sender, RoutedEventArgs e) {
            this.End();
        }
        /// <summary>
        /// Since the Popup does not cover the whole screen we handle the mouse
        /// even here
        /// </summary>
        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Because we can't use both mouse and keyboard to move forward in teh tour
            // (key events are raised twice because they are being handled by both
            //  the popup and this border we have to filter it)
            // we need to see if the window was activate less than a second ago
            if (DateTime.Now.Subtract(_activated).TotalSeconds >= 1.0) {
                // The click only advances if the last window activation was at least a second ago.
                // For example, activation at 0.4 seconds before a click gives 0.4 < 1.0 and the
                // click is ignored, so the click that brings the window back does not also skip a
                // slide.
                ShowNextTourSlide();
            }
        }
        /// <summary>
        /// Handle kbd shortcuts in popup
        /// </summary>
        private void OnPreviewKeyUp(object sender, KeyEventArgs e) {
            // Only Enter and Escape are handled; every other key is ignored.
            if (e.Key == Key.Return) {
                ShowNextTourSlide();
            }
            else if (e.Key == Key.Escape) {
                this.End();
            }
        }
        /// <summary>
        /// Clicking on the popup moves the tour to the next slide
        /// </summary>
        private void OnPopupMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Popup clicks advance without the one-second activation filter used on the spotlight.
            ShowNextTourSlide();
        }
        /// <summary>
        /// Updates the tour to the next element
        /// </summary>
        private void ShowNextTourSlide() {
            // An empty queue ends the tour, so the advance after the last slide closes everything.
            if (_tour.Count > 0) {
                _currentItem = _tour.Dequeue();
                // In accessible mode the view-settings slide is skipped by recursing to the next
                // one. The flow tour then shows 6 slides and the fixed tour 8. If the skipped
                // slide were last, the recursion would reach the empty queue and end.
                if (UserSettings.Instance.EnableAccessibleMode &&
                    _currentItem.XamlElementName == "ViewSettingsPopupButton") {
                    ShowNextTourSlide();
                }
                else {
                    ProcessSlide();
                }
            }
            // End tour
            else {
                End();
            }
        }
        /// <summary>
        /// Hightlights the current item
        /// </summary>
        private void ProcessSlide() {
            // All controls are shown first so the target element is laid out and has a real
            // position and size to measure.
            _view.GoToVisualState("ShowAllControls");
            // Get the border and adjust the radial brush
            Border spotlight = _view.GetTemplateChild<Border>("SpotlightBorder");
            if (spotlight != null) {
                // The spotlight's OpacityMask must be a RadialGradientBrush; the as-cast gives
                // null otherwise.
                RadialGradientBrush brush = spotlight.OpacityMask as RadialGradientBrush;
                FrameworkElement element = _view.GetTemplateChild<FrameworkElement>(
                    _currentItem.XamlElementName);
                // The (5, -5) nudge is added to the element's top-left before transforming, moving
                // the center 5 pixels right and 5 up.
                Point center = ElementToPoint(element, new Point(5, -5));
                brush.Center = center;
                // Setting GradientOrigin to the same point as Center makes the gradient radiate
                // evenly from the element's center.
                brush.GradientOrigin = center;
                // The radii are the element's full size as a fraction of the window, which assumes
                // the spotlight spans the window. A 100×40 element in a 1000×800 window gives
                // RadiusX 0.1 and RadiusY 0.05, an ellipse twice the element's size.
                brush.RadiusX = element.ActualWidth / App.Current.MainWindow.ActualWidth;
                brush.RadiusY = element.ActualHeight / App.Current.MainWindow.ActualHeight;
                // The two overrides apply independently. The BookmarkRight slide sets RadiusX 0.07
                // and RadiusY 0.1 whatever the bookmark's size.
                if (_currentItem.OverrideRadiusY != 0) {
                    brush.RadiusY = _currentItem.OverrideRadiusY;
                }
                if (_currentItem.OverrideRadiusX != 0) {
                    brush.RadiusX = _currentItem.OverrideRadiusX;
                }
                // show the spotlight
                spotlight.Visibility = Visibility.Visible;
                // Fades in to opacity 0.7 over 700 ms.
                AnimationHelper.FadeIn(spotlight, 0.7, TimeSpan.FromMilliseconds(700));
                // set up and show the popup
                Popup popup = _view.GetTemplateChild<Popup>("TourPopup");
                // The popup is anchored to the same element the spotlight centers on, using that
                // slide's placement mode and pixel offsets.
                popup.VerticalOffset = _currentItem.Offset.Y;
                popup.HorizontalOffset = _currentItem.Offset.X;
                popup.PlacementTarget = element;
                popup.Placement = _currentItem.Placement;
                // An inactive window does not open the popup; OnWindowActivated opens it later.
                if (App.Current.MainWindow.IsActive)
                    popup.IsOpen = true;
                // Update text and icon
                TextBlock tourTitle = _view.GetTemplateChild<TextBlock>("TourPopupTitle");
                TextBlock tourDescription = _view.GetTemplateChild<TextBlock>("TourPopupDescription");
                Image tourIcon = _view.GetTemplateChild<Image>("TourPopupIcon");
                
                // With an icon the title is pushed right by 35 pixels; without one the margin is
                // reset to zero, undoing a previous slide's indent.
                if (_currentItem.Icon != null) {
                    tourTitle.Margin = new Thickness(35, 0, 0, 0);
                    tourIcon.Source = _currentItem.Icon;
                    tourIcon.Visibility = Visibility.Visible;
                }
                else {
                    tourTitle.Margin = new Thickness(0, 0, 0, 0);
                    tourIcon.Visibility = Visibility.Collapsed;
                }
                // The height is computed in a deferred callback scheduled before the text is set
                // below, so it reads sizes taken after the new text was assigned. If the title has
                // no measured height yet, a fixed 200 is used. For example, title 20 and
                // description 60 give 20 + 60 + 38 + 10 = 128.
                AnimationHelper.Delay(TimeSpan.FromMilliseconds(1), delegate() {
                    if (double.IsNaN(tourTitle.ActualHeight) ||
                        tourTitle.ActualHeight == 0) {
                        popup.Height = 200;
                    } else {
                        popup.Height = tourTitle.ActualHeight + 
                            tourDescription.ActualHeight + 38 /* close button + margin */ +
                            10 /* breathing room */;
                    }
                    // Focusing the title inside the popup routes key presses through the popup's
                    // PreviewKeyUp, where Enter and Escape are handled.
                    tourTitle.Focus();
                });
                tourTitle.Text = _currentItem.Title;
                tourDescription.Text = _currentItem.Description;
            }
        }
        /// <summary>
        /// Refocus popup even if it was open
        /// </summary>
        private void OnWindowActivated(object sender, EventArgs e) {
            // Activation only matters once a slide is current; before that there is no popup to
            // restore.
            if (_currentItem != null) {
                // The activation time feeds the one-second click filter on the spotlight.
                _activated = DateTime.Now;
                // The popup is reopened after a 1 ms delay even if it is already open, which
                // covers a slide processed while the window was inactive.
                AnimationHelper.Delay(TimeSpan.FromMilliseconds(1), delegate() {
                    Popup popup = _view.GetTemplateChild<Popup>("TourPopup");
                    if (popup != null)
                        popup.IsOpen = true;
                });
            }
        }
        /// <summary>
        /// Hide when the window is deactivated
        /// </summary>
        private void OnWindowDeactivated(object sender, EventArgs e) {
            // Deactivation always closes the popup. ProcessSlide and OnWindowActivated open it
            // again.
            Popup popup = _view.GetTemplateChild<Popup>("TourPopup");
            if (popup != null) {
                popup.IsOpen = false;
            }
        }
        /// <summary>
        /// Helper method to get a screen point for the center of an element
		/// in 0-1 coordinates to be fed to radial gradient brush
		/// Assumes the element does not move after this function is called.
        /// </summary>
        /// <param name="element">The element to center on</param>
        /// <param name="offset">Offset from the center in pixels</param>
        private static Point ElementToPoint(FrameworkElement element, Point offset) {
            // A null element maps to (0,0), the top-left of the window.
            if (element == null) return new Point();
            GeneralTransform xform = null;
            // TransformToVisual can throw when the element cannot be related to the window. Any
            // exception is caught and (0,0) is returned.
            try {
                xform = element.TransformToVisual(App.Current.MainWindow as Window);
            }
            catch {
                // The element may be temporarily offscreen which can lead to an exception.
                // So we return some default values. 
                return new Point();
            }
            // Only the element's top-left corner plus the pixel offset is transformed; half the
            // element's size is added afterward to reach its center.
            Point point = xform.Transform(
                new Point(0 + offset.X, 0 + offset.Y));
            double pointWidthOffset = element.ActualWidth / 2;
            double pointHeightOffset = element.ActualHeight / 2;
            // Dividing by the window's render size turns pixels into 0–1 brush coordinates. For
            // example, top-left (200,100), offset (5,-5), size 80×40 and window 1000×500 give
            // ((205+40)/1000, (95+20)/500) = (0.245, 0.23).
            return new Point(
                ((point.X) + pointWidthOffset) / App.Current.MainWindow.RenderSize.Width,
                ((point.Y) + pointHeightOffset) / App.Current.MainWindow.RenderSize.Height);
        }
        #endregion
    }
}
