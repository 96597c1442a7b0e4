/*
 * Hosts a MediaControl template part in a modal dialog, places it over a given screen rectangle
 * when asked, and sizes it by whether the media has video. Source, HasVideo and VideoSize are
 * dependency properties for the template to bind, and only HasVideo is read here, by Show.
 */
using System;
using System.Windows;
using TORVALIX.Windows.Controls;
using TORVALIX.Windows.Views;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Controls
{
    [TemplatePart(Name = "PART_MediaControl", Type = typeof(MediaControl))]
    public class MediaPlayerDialog : DialogBase
    {
        private MediaControl _mediaControl;

        public MediaPlayerDialog()
        {
        }

        #region HasVideo DependencyProperty

        public static readonly DependencyProperty HasVideoProperty =
            DependencyProperty.Register("HasVideo", typeof(bool), typeof(MediaPlayerDialog), new PropertyMetadata());

        public bool HasVideo
        {
            get { return (bool)GetValue(HasVideoProperty); }
            set { SetValue(HasVideoProperty, value); }
        }

        #endregion

        #region VideoSize DependencyProperty

        public static readonly DependencyProperty VideoSizeProperty =
            DependencyProperty.Register("VideoSize", typeof(Size), typeof(MediaPlayerDialog), new PropertyMetadata());

        public Size VideoSize
        {
            get { return (Size)GetValue(VideoSizeProperty); }
            set { SetValue(VideoSizeProperty, value); }
        }
        #endregion

        #region Source

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(Uri), typeof(MediaPlayerDialog), new PropertyMetadata());

        public Uri Source {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        #endregion

        /// <summary>
        /// With playInPlace the window is placed by hand: video sits 5 units up and left of
        /// screenRect, while audio centres a 500-wide window on it and sits 10 units above. For
        /// example, Left 300 and Width 200 give 300 - (500 - 200) / 2 = 150. Without playInPlace
        /// the default startup location applies. ShowDialog blocks until the dialog closes.
        /// </summary>
        public void Show(Rect screenRect, bool playInPlace)
        {
            if (playInPlace) {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Left = screenRect.Left - (HasVideo ? 5 : (500 - screenRect.Width) / 2);
                Top = screenRect.Top - (HasVideo ? 5 : 10);
            }
            MinWidth = HasVideo ? 100 : 500;
            ShowDialog();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _mediaControl = GetTemplateChild("PART_MediaControl") as MediaControl;
        }

        /// <summary>
        /// Returns false when the template had no MediaControl part or when the part did not take
        /// focus.
        /// </summary>
        public override bool SetInitialFocus()
        {
            return _mediaControl != null && _mediaControl.Focus();
        }
    }
}
