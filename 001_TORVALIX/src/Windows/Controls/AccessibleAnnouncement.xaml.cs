using System;
using System.Windows;
using System.Windows.Controls;

namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// WORKAROUND: PR-9977 - The textBlock accessible object will not respond to certain
    /// automation view flag requests until an AA client tell it to expose its object's state
    /// data. A client can do this by querying the text property of the object.
    /// As a work around to this bug I am creating a custom UserControl
    /// that has two textBlocks in it. These textBlocks will flip-flop whenever the UserControls
    /// text property changes, setting their text to the new text, and setting their accessible
    /// announcement to this new text. The announcement will occur when the text element
    /// gets focused. 
    /// </summary>
    public partial class AccessibleAnnouncement : UserControl
    {
        private int _currentIndex;

        /// <summary>
        /// Default is 5 seconds; zero or less announces every change.
        /// </summary>
        public static readonly DependencyProperty AnnouncementIntervalProperty =
            DependencyProperty.Register("AnnouncementInterval", typeof(double), typeof(AccessibleAnnouncement),
                                        new FrameworkPropertyMetadata(5.0));

        /// <summary>
        /// Minimum interval in seconds between announcements
        /// </summary>
        public double AnnouncementInterval
        {
            get { return (double)GetValue(AnnouncementIntervalProperty); }
            set { SetValue(AnnouncementIntervalProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(AccessibleAnnouncement),
                                        new PropertyMetadata(TextPropertyChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private DateTime _lastAnnouncementTime = DateTime.MinValue;

        private static void TextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((AccessibleAnnouncement)obj).TextChanged();
        }

        public AccessibleAnnouncement()
        {
            InitializeComponent();
        }

        private void TextChanged()
        {
            // A disabled control neither announces nor resets the interval.
            if (IsEnabled)
            {
                var now = DateTime.Now;
                // The MinValue start lets the first change through. Changes inside the interval
                // are dropped, not queued: with 5 seconds, a change 2 seconds after the last
                // announcement is never shown.
                if ((now - _lastAnnouncementTime).TotalSeconds >= AnnouncementInterval)
                {
                    // Flips between children 0 and 1, so layoutRoot must hold exactly two
                    // TextBlocks; focus then always moves to the other one.
                    _currentIndex = 1 - _currentIndex;
                    var tb = (TextBlock)layoutRoot.Children[_currentIndex];
                    tb.Text = Text;
                    // TextBlock is not focusable by default, so Focus() would fail without this.
                    tb.Focusable = true;
                    tb.Focus();
                    _lastAnnouncementTime = now;
                }
            }
        }
    }
}
