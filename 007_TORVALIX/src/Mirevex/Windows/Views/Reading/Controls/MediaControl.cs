/*
 * Plays a media source inside a templated control by driving the template's MediaElement through a
 * Storyboard that holds one MediaTimeline, and mirrors the playback state into dependency
 * properties for binding. OnApplyTemplate finds the element, builds the timeline and storyboard,
 * hooks the media and timeline events, and then calls Open, so a Source set before the template
 * arrives is loaded at that point. Open starts the storyboard and pauses it at once, and
 * MediaOpened later resumes it and sets IsPlaying. The position flows out through
 * CurrentTimeInvalidated into CurrentTime and CurrentTimeInSeconds. Writes to CurrentTimeInSeconds
 * and IsPlaying flow back as seeks, pauses and resumes. Reaching the end, through MediaEnded or
 * through the clock entering Filling, rewinds to zero and clears IsPlaying.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Controls
{
    [TemplatePart(Name = "PART_MediaElement", Type = typeof (MediaElement))]
    public class MediaControl : Control
    {
        /// <summary>
        /// Template part found in OnApplyTemplate; it stays null until a template containing
        /// PART_MediaElement is applied, and the handlers check it or _storyboard before touching
        /// playback.
        /// </summary>
        private MediaElement _mediaElement;
        /// <summary>
        /// Created with _mediaTimeline only when the media element exists; the storyboard owns the
        /// timeline, and seek, pause and resume calls go through it rather than through the
        /// element.
        /// </summary>
        private Storyboard _storyboard;
        private MediaTimeline _mediaTimeline;
        /// <summary>
        /// True only while MediaTimeline_CurrentTimeInvalidated writes CurrentTimeInSeconds, so
        /// CurrentTimeInSecondsChanged can tell a clock update from a user seek and does not seek
        /// back to where the clock already is.
        /// </summary>
        bool _isMediaTimelineTimeChanging;
        /// <summary>
        /// Public field set to the same element as _mediaElement each time a template is applied.
        /// </summary>
        public MediaElement mediaElement;


        #region VideoSize DependencyProperty

        /// <summary>
        /// Stored only; nothing in this class reads or writes it.
        /// </summary>
        public static readonly DependencyProperty VideoSizeProperty =
            DependencyProperty.Register("VideoSize", typeof (Size), typeof (MediaControl), new PropertyMetadata());

        public Size VideoSize {
            get{return (Size)GetValue(VideoSizeProperty);}
            set{SetValue(VideoSizeProperty, value);}
        }
        #endregion

        #region Source DependencyProperty

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof (Uri), typeof (MediaControl),
            new PropertyMetadata(SourcePropertyChanged));

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Forwards the new Uri to SourceChanged, which reopens through Open; before a template is
        /// applied, Open does nothing because _mediaTimeline is still null.
        /// </summary>
        private static void SourcePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            ((MediaControl)obj).SourceChanged((Uri)e.NewValue);
        }

        #endregion

        #region CurrentTime DependencyProperty

        /// <summary>
        /// Read-only to callers and set only from the timeline handler through the private key;
        /// seeking is done through CurrentTimeInSeconds instead.
        /// </summary>
        private static readonly DependencyPropertyKey CurrentTimePropertyKey =
            DependencyProperty.RegisterReadOnly("CurrentTime", typeof(TimeSpan), typeof(MediaControl),
            new PropertyMetadata());

        public static readonly DependencyProperty CurrentTimeProperty = CurrentTimePropertyKey.DependencyProperty;

        public TimeSpan CurrentTime
        {
            get { return (TimeSpan)GetValue(CurrentTimeProperty); }
            private set { SetValue(CurrentTimePropertyKey, value); }
        }

        #endregion

        #region CurrentTimeInSeconds DependencyProperty

        /// <summary>
        /// Two-way by default, so a bound slider both follows playback and seeks when the user
        /// moves it; the default is 0.
        /// </summary>
        public static readonly DependencyProperty CurrentTimeInSecondsProperty =
            DependencyProperty.Register("CurrentTimeInSeconds", typeof(double), typeof(MediaControl),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CurrentTimeInSecondsPropertyChanged));

        public double CurrentTimeInSeconds
        {
            get { return (double)GetValue(CurrentTimeInSecondsProperty); }
            set { SetValue(CurrentTimeInSecondsProperty, value); }
        }

        private static void CurrentTimeInSecondsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            ((MediaControl)obj).CurrentTimeInSecondsChanged((double)e.NewValue);
        }
        #endregion

        #region Volume DependencyProperty

        /// <summary>
        /// Defaults to 0 until a template is applied, when OnApplyTemplate copies in the element's
        /// own volume.
        /// </summary>
        public static readonly DependencyProperty VolumeProperty =
            DependencyProperty.Register("Volume", typeof (double), typeof (MediaControl),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, VolumePropertyChanged));

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        /// <summary>
        /// Pushes to the element only after a template is applied; a value set earlier is
        /// overwritten by the element's volume in OnApplyTemplate.
        /// </summary>
        private static void VolumePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            var element = ((MediaControl)obj)._mediaElement;
            if (element != null)
                element.Volume = (double)e.NewValue;
        }

        #endregion

        #region DurationInSeconds DependencyProperty

        /// <summary>
        /// Defaults to 1 and keeps its last value until media with a known duration opens; changing
        /// Source does not reset it.
        /// </summary>
        private static readonly DependencyPropertyKey DurationInSecondsPropertyKey =
            DependencyProperty.RegisterReadOnly("DurationInSeconds", typeof (double), typeof (MediaControl),
            new PropertyMetadata(1d));

        public static readonly DependencyProperty DurationInSecondsProperty = DurationInSecondsPropertyKey.DependencyProperty;

        public double DurationInSeconds {
            get { return (double)GetValue(DurationInSecondsProperty); }
            private set { SetValue(DurationInSecondsPropertyKey, value); }
        }

        #endregion

        #region HasVideo DependencyProperty

        /// <summary>
        /// Stored only; nothing in this class reads or writes it.
        /// </summary>
        public static readonly DependencyProperty HasVideoProperty =
            DependencyProperty.Register("HasVideo", typeof (bool), typeof (MediaControl), new PropertyMetadata());

        public bool HasVideo
        {
            get { return (bool)GetValue(HasVideoProperty); }
            set { SetValue(HasVideoProperty, value); }
        }

        #endregion

        #region IsPlaying DependencyProperty

        /// <summary>
        /// Two-way by default; its change callback pauses or resumes the storyboard, so setting it
        /// is how callers play and pause.
        /// </summary>
        public static readonly DependencyProperty IsPlayingProperty =
            DependencyProperty.Register("IsPlaying", typeof (bool), typeof (MediaControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsPlayingPropertyChanged));

        public bool IsPlaying {
            get { return (bool)GetValue(IsPlayingProperty); }
            set { SetValue(IsPlayingProperty, value); }
        }

        private static void IsPlayingPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
            ((MediaControl)obj).IsPlayingChanged((bool)e.NewValue);
        }

        #endregion

        static MediaControl()
        {
            // Points the default style key at this type so the theme style that supplies the
            // template parts is used.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MediaControl), new FrameworkPropertyMetadata(typeof(MediaControl)));
        }

        public override void OnApplyTemplate()
        {
            // Detaches the opened, failed and ended handlers from a previous template's element
            // before the new template's element replaces it.
            if (_mediaElement != null)
            {
                _mediaElement.MediaOpened -= MediaElement_MediaOpened;
                _mediaElement.MediaFailed -= MediaElement_MediaFailed;
                _mediaElement.MediaEnded -= MediaElement_MediaEnded;
            }

            base.OnApplyTemplate();

            _mediaElement = GetTemplateChild("PART_MediaElement") as MediaElement;
            mediaElement = _mediaElement as MediaElement;

            if (_mediaElement != null)
            {
                // HoldEnd keeps the clock in the Filling state at the end instead of stopping, and
                // MediaTimeline_CurrentStateInvalidated watches for that state to rewind.
                _mediaTimeline = new MediaTimeline {FillBehavior = FillBehavior.HoldEnd };
                _mediaTimeline.CurrentTimeInvalidated += MediaTimeline_CurrentTimeInvalidated;
                _mediaTimeline.CurrentStateInvalidated += MediaTimeline_CurrentStateInvalidated;
                // Once the storyboard begins, the timeline drives the element as its clock, so the
                // element is controlled through the storyboard from then on.
                Storyboard.SetTarget(_mediaTimeline, _mediaElement);
                // Slip lets the storyboard's clock wait on the media, for example while buffering,
                // rather than run ahead of it.
                _storyboard = new Storyboard {SlipBehavior = SlipBehavior.Slip};
                _storyboard.Children.Add(_mediaTimeline);

                _mediaElement.MediaOpened += MediaElement_MediaOpened;
                _mediaElement.BufferingStarted += OnBufferingStarted;
                _mediaElement.BufferingEnded += OnBufferingEnded;
                _mediaElement.MediaFailed += MediaElement_MediaFailed;
                _mediaElement.MediaEnded += MediaElement_MediaEnded;

                // Open runs after the handlers are attached so MediaOpened is seen for a Source
                // set before the template arrived; Volume is then seeded from the element's own
                // value.
                Open();
                Volume = _mediaElement.Volume;
            }

            var volumeButton = GetTemplateChild("PART_Volume") as Button;
            if (volumeButton != null)
            {
                // The popup part is looked up on each click and opened; nothing here closes it.
                volumeButton.Click += (sender, e) =>
                    {
                        var volumeSlider = GetTemplateChild("PART_VolumeSlider") as System.Windows.Controls.Primitives.Popup;
                        volumeSlider.IsOpen = true;
                    };
            }
        }

        private void OnBufferingStarted(object sender, RoutedEventArgs e)
        {
            // Buffering switches to FirstLoad, and the end of buffering, a successful open and a
            // failure all switch to RubberSheeting.
            VisualStateManager.GoToState(this, LoadingStates.FirstLoad.ToString(), true);
        }

        private void OnBufferingEnded(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, LoadingStates.RubberSheeting.ToString(), true);
        }

        public void Stop()
        {
            // _mediaTimeline is set only together with _storyboard and _mediaElement, so this one
            // check guards all three.
            if (_mediaTimeline != null) {
                _storyboard.Stop();
                _mediaTimeline.Source = null;
                // MediaElement.Stop cannot be called while a clock controls the element, so it
                // runs only when Clock is null.
                if (_mediaElement.Clock == null)
                    _mediaElement.Stop();
                _mediaElement.Close();
            }
        }

        /// <summary>
        /// Entering and every move both go to MouseOver, so a state set elsewhere is replaced on
        /// the next move while the pointer stays over the control.
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            VisualStateManager.GoToState(this, "MouseOver", true);
        }
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VisualStateManager.GoToState(this, "Normal", true);
        }


        private void Open()
        {
            // Stops first so the previous media's clock ends before the source is swapped; with a
            // null Source the storyboard stays stopped and nothing plays.
            if (_mediaTimeline != null) {
                _storyboard.Stop();
                _mediaTimeline.Source = Source;
                if (Source != null) {
                    _storyboard.Begin();
                    // This seem to help clear off the last frame from the previous media
                    _storyboard.Pause();
                }
            }
        }

        /// <summary>
        /// The storyboard that Open left paused is resumed here, so opened media starts playing at
        /// once even when IsPlaying was already true and raises no change.
        /// </summary>
        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, LoadingStates.RubberSheeting.ToString(), true);

            if (_mediaElement != null) {
                // NaturalDuration has no TimeSpan when the length of the media is unknown, and
                // DurationInSeconds then keeps its earlier value.
                var duration = _mediaElement.NaturalDuration;
                if (duration.HasTimeSpan)
                {
                    DurationInSeconds = _mediaElement.NaturalDuration.TimeSpan.TotalSeconds;
                }
                IsPlaying = true;
                _storyboard.Resume();
            }
        }

        private void MediaElement_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            VisualStateManager.GoToState(this, LoadingStates.RubberSheeting.ToString(), true);
            // The visual state is switched before the modal message box, which blocks until it is
            // dismissed.
            MessageBox.Show("Could not open media.");
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            Rewind();
        }

        /// <summary>
        /// Clearing IsPlaying pauses through IsPlayingChanged before the seek, so the control ends
        /// up paused at zero.
        /// </summary>
        private void Rewind()
        {
            IsPlaying = false;
            _storyboard.Seek(TimeSpan.Zero);
        }

        /// <summary>
        /// Copies the element's Position into both time properties with the guard flag raised; the
        /// write to CurrentTimeInSeconds runs its change callback synchronously, which sees the
        /// flag and does not seek.
        /// </summary>
        private void MediaTimeline_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            if (_mediaElement != null)
            {
                _isMediaTimelineTimeChanging = true;
                CurrentTime = _mediaElement.Position;
                CurrentTimeInSeconds = CurrentTime.TotalSeconds;
                _isMediaTimelineTimeChanging = false;
            }
        }

        private void MediaTimeline_CurrentStateInvalidated(object sender, EventArgs e)
        {
            // Filling while IsPlaying means the clock ran to its end and is holding there, so this
            // rewinds the same way MediaEnded does.
            if (IsPlaying && _storyboard.GetCurrentState() == ClockState.Filling)
            {
                Rewind();
            }
        }

        private void SourceChanged(Uri source)
        {
            Open();
        }

        /// <summary>
        /// Example: a slider bound two-way sets 30 during playback; IsPlaying goes false and
        /// pauses, the storyboard seeks to 30 s, then IsPlaying goes back to true and Resume
        /// restarts playback. When not playing, it only seeks. Values written by the timeline
        /// handler are ignored through the flag check.
        /// </summary>
        private void CurrentTimeInSecondsChanged(double currentTimeInSeconds)
        {
            var wasPlaying = IsPlaying;
            if (!_isMediaTimelineTimeChanging && _storyboard != null)
            {
                IsPlaying = false;
                _storyboard.Seek(TimeSpan.FromSeconds(currentTimeInSeconds));
                if (wasPlaying)
                {
                    IsPlaying = wasPlaying;
                    _storyboard.Resume();
                }
            }
        }

        /// <summary>
        /// Does nothing before a template is applied, so an early value is not applied to a
        /// storyboard created later; the property and the argument both hold the new value inside
        /// this callback.
        /// </summary>
        private void IsPlayingChanged(bool isPlaying)
        {
            if (_storyboard == null)
                return;
            if (IsPlaying)
                _storyboard.Resume();
            else
                _storyboard.Pause();
        }
    }
}
