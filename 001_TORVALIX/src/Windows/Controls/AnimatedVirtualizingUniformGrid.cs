/*
 * Replaces jumps in the grid's vertical scroll offset with an eased animation. A requested offset
 * is clamped, then animated through a private dependency property whose change callback pushes
 * each frame into the base grid's offset logic. IsScrolling turns on when an animated scroll
 * starts and turns off shortly after the latest animation completes. Requests that don't notify
 * scrolling, or come while animation is disabled, set the offset at once and cancel any running
 * animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TORVALIX.Windows.Controls
{
    /// <summary>
    /// VirtualizingUniformGrid with support of animations.
    /// </summary>
    public class AnimatedVirtualizingUniformGrid : VirtualizingUniformGrid
    {
        #region Fields

        /// <summary>
        /// Length of one scroll animation, in milliseconds.
        /// </summary>
        private const int AnimationDuration = 500;
        /// <summary>
        /// Milliseconds to wait after an animation completes before IsScrolling is cleared.
        /// </summary>
        private const int DelayBeforeReportingThatScrollingHasStopped = 100;

        private static readonly DependencyProperty IsAnimationEnabledProperty =
            DependencyProperty.Register("IsAnimationEnabled", typeof(bool), typeof(AnimatedVirtualizingUniformGrid), new PropertyMetadata(true));

        private static readonly DependencyProperty AnimatedVerticalOffsetProperty =
            DependencyProperty.Register("AnimatedVerticalOffset", typeof(double), typeof(AnimatedVirtualizingUniformGrid), new PropertyMetadata(AnimatedVerticalOffsetPropertyChanged));

        /// <summary>
        /// The most recently started animation; a timer only clears IsScrolling if its animation is
        /// still this one, so an older animation finishing can't end a newer scroll.
        /// </summary>
        private DoubleAnimationUsingKeyFrames _activeAnimation;

        #endregion // Fields

        #region Properties

        public bool IsAnimationEnabled
        {
            get { return (bool)GetValue(IsAnimationEnabledProperty); }
            set { SetValue(IsAnimationEnabledProperty, value); }
        }

        private double AnimatedVerticalOffset
        {
            get { return (double)GetValue(AnimatedVerticalOffsetProperty); }
            set { SetValue(AnimatedVerticalOffsetProperty, value); }
        }

        #endregion Properties

        #region Methods

        private static void AnimatedVerticalOffsetPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ((AnimatedVirtualizingUniformGrid)obj).AnimatedVerticalOffsetChanged((double)e.NewValue);
        }

        private void AnimatedVerticalOffsetChanged(double newValue)
        {
            // Calls the base method directly, because the override would go to its non-animated
            // branch and cancel the running animation; passing false keeps the base from raising
            // its own scrolling-started handling.
            base.SetVerticalOffsetCore(newValue, false);
        }

        protected override void SetVerticalOffsetCore(double offsetParameter, bool notifyIsScrolling)
        {
            // Clamping first keeps the animation's end value inside the extent.
            offsetParameter = ClampVerticalOffset(offsetParameter);

            if (notifyIsScrolling && IsAnimationEnabled)
            {
                IsScrolling = true;

                TimeSpan duration = TimeSpan.FromMilliseconds(AnimationDuration);

                KeyTime keyTime = KeyTime.FromTimeSpan(duration);
                KeySpline keySpline = new KeySpline(0.024, 0.914, 0.717, 1);
                SplineDoubleKeyFrame frame = new SplineDoubleKeyFrame(offsetParameter, keyTime, keySpline);

                DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
                animation.KeyFrames.Add(frame);
                animation.Completed += delegate
                {
                    DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(DelayBeforeReportingThatScrollingHasStopped) };
                    timer.Tick += (EventHandler)delegate
                    {
                        if (_activeAnimation == animation)
                        {
                            _activeAnimation = null;
                            IsScrolling = false;
                        }

                        timer.Stop();
                    };
                    timer.Start();
                };

                // BeginAnimation replaces any animation already running on the property,
                // continuing from the current animated value.
                BeginAnimation(AnimatedVerticalOffsetProperty, animation);
                _activeAnimation = animation;
            }
            else
            {
                // The local value only takes effect once the animation is removed on the next
                // line; the change callback then applies it to the base offset.
                AnimatedVerticalOffset = offsetParameter;
                BeginAnimation(AnimatedVerticalOffsetProperty, null);
                // Clears IsScrolling only when an animation was cancelled here, since its timer
                // will no longer do so.
                if (_activeAnimation != null)
                {
                    IsScrolling = false;
                }
                _activeAnimation = null;
            }
        }

        #endregion Methods
    }
}
