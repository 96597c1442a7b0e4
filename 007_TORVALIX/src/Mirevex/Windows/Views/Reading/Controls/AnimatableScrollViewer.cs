using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TORVALIX.Mirevex.Windows.Views.Reading.Controls
{
    /// <summary>
    /// ScrollViewer that animates to TargetOffset. Offset follows the viewport and drives it.
    /// </summary>
    public class AnimatableScrollViewer : ScrollViewer
    {
        private static readonly TimeSpan scrollTime = TimeSpan.FromMilliseconds(300);

        private bool _isScrolling;
        private PointAnimationUsingKeyFrames _animation;

        public static readonly DependencyProperty TargetOffsetProperty =
            DependencyProperty.Register("TargetOffset",
                                         typeof(Point),
                                         typeof(AnimatableScrollViewer),
                                         new PropertyMetadata(TargetOffsetPropertyChanged));

        public Point TargetOffset
        {
            get
            {
                return (Point)GetValue(TargetOffsetProperty);
            }
            set
            {
                SetValue(TargetOffsetProperty, value);
            }
        }

        static void
            TargetOffsetPropertyChanged(DependencyObject obj,
                                         DependencyPropertyChangedEventArgs e)
        {
            AnimatableScrollViewer scroller = (AnimatableScrollViewer)obj;
            scroller.TargetOffsetChanged((Point)e.NewValue);
        }

        void TargetOffsetChanged(Point newTargetOffset)
        {
            // Ignore TargetOffset changes during scrolling.
            // If the user has another input device then they could change
            // TargetOffset while this ScrollViewer is animating.  In some cases,
            // the best thing to do would be to fast complete the current animation.
            // In other cases, it might be preferred to smoothly change the current
            // animation to the new final value.  This is somewhat complex so we are
            // just letting the current animation complete in this code sample.

            if (_isScrolling)
            {
                return;
            }

            // Control points (0.25,0) and (0.25,1), so the scroll starts and ends slowly.
            KeySpline d = new KeySpline(0.25, 0.0, 0.25, 1.0);
            SplinePointKeyFrame key = new SplinePointKeyFrame(newTargetOffset, KeyTime.FromTimeSpan(scrollTime), d);
            var animation = new PointAnimationUsingKeyFrames();
            animation.KeyFrames.Add(key);
            // The ScrollViewer may already be scrolled the full distance that we
            // just asked it to animate over.  If it is then we don't get a Completed
            // event so we need to update the Offset property and remove the
            // animation.  If it isn't then the animation will do the final update
            // for us.
            animation.Completed += delegate
            {
                // Only the most recent animation finalizes; Completed from a replaced animation is
                // ignored. Offset is set before the animation is removed, because removing it
                // reverts the property to its base value.
                if (_animation == animation)
                {
                    Offset = newTargetOffset;
                    BeginAnimation(OffsetProperty, null);
                    _animation = null;
                }
            };
            BeginAnimation(OffsetProperty, animation);
            _animation = animation;
        }

        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset",
                                         typeof(Point),
                                         typeof(AnimatableScrollViewer),
                                         new FrameworkPropertyMetadata(
                                            new Point(),
                                            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                            OnOffsetChanged));

        public Point Offset
        {
            get
            {
                return (Point)GetValue(OffsetProperty);
            }
            set
            {
                SetValue(OffsetProperty, value);
            }
        }

        static void
            OnOffsetChanged(DependencyObject obj,
                             DependencyPropertyChangedEventArgs e)
        {
            AnimatableScrollViewer scroller = (AnimatableScrollViewer)obj;
            scroller.OnOffsetChanged((Point)e.NewValue);
        }

        void OnOffsetChanged(Point newOffset)
        {
            // When the Offset property changes, update the viewport's offset.
            // This call to ScrollToHorizontalOffset comes from the
            // reusable AnimatableScrollViewer.

            ScrollToHorizontalOffset(newOffset.X);
            // Runs on every Offset change, including each animation frame.
            ScrollToVerticalOffset(newOffset.Y);
        }

        protected override void
            OnPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // When the scroll viewer is scrolled by the user, update its
            // Offset property to match the viewport's offset.

            if (args.Property == HorizontalOffsetProperty ||
                args.Property == VerticalOffsetProperty)
            {
                // The flag stops TargetOffsetChanged from starting an animation while TargetOffset
                // is synced to a position already reached.
                _isScrolling = true;
                TargetOffset = Offset = new Point(HorizontalOffset, VerticalOffset);
                _isScrolling = false;
            }
            base.OnPropertyChanged(args);
        }

        /// <summary>
        /// Left-button presses do not reach the base ScrollViewer handling.
        /// </summary>
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
        }
    }
}
