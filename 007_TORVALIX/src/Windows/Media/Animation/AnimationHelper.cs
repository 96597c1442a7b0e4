using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TORVALIX.Windows.Media.Animation
{
    /// <summary>
    /// Short code-behind animations: delayed calls, fades and slides.
    /// </summary>
    public static class AnimationHelper
    {
        /// <summary>
        /// The callback that Delay runs.
        /// </summary>
        public delegate void DelayDelegate();

        /// <summary>
        /// The fade length used when none is given.
        /// </summary>
        private static readonly TimeSpan DefaultDuration = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// Runs the callback once, on the calling thread's dispatcher, after the delay.
        /// </summary>
        public static void Delay(TimeSpan delay, DelayDelegate callback)
        {
            var timer = new DispatcherTimer { Interval = delay };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                callback();
            };
            timer.Start();
        }

        /// <summary>
        /// Makes the element visible and fades its opacity to the given value (300 ms unless a
        /// duration is given).
        /// </summary>
        public static void FadeIn(this UIElement element, double to = 1, TimeSpan duration = default(TimeSpan))
        {
            element.Visibility = Visibility.Visible;
            Animate(element, to, duration, TimeSpan.Zero, null);
        }

        /// <summary>
        /// Fades the element's opacity to the given value (300 ms unless a duration is given),
        /// starting after begin, and then sets its visibility to end.
        /// </summary>
        public static void FadeOut(this UIElement element, double to = 0, TimeSpan duration = default(TimeSpan),
                                   TimeSpan begin = default(TimeSpan), Visibility end = Visibility.Collapsed)
        {
            Animate(element, to, duration, begin, end);
        }

        /// <summary>
        /// Slides the transform from one offset to another, along X when horizontal, otherwise
        /// along Y.
        /// </summary>
        public static void Translate(TranslateTransform transform, bool horizontal, double from, double to, TimeSpan duration)
        {
            var animation = new DoubleAnimation(from, to, new Duration(duration));
            transform.BeginAnimation(horizontal ? TranslateTransform.XProperty : TranslateTransform.YProperty, animation);
        }

        /// <summary>
        /// Animates Opacity; when done, the animation is removed so the final value stays as a
        /// plain value that later code can set again.
        /// </summary>
        private static void Animate(UIElement element, double to, TimeSpan duration, TimeSpan begin, Visibility? end)
        {
            if (duration == TimeSpan.Zero)
            {
                duration = DefaultDuration;
            }
            var animation = new DoubleAnimation(to, new Duration(duration)) { BeginTime = begin };
            animation.Completed += (sender, e) =>
            {
                element.BeginAnimation(UIElement.OpacityProperty, null);
                element.Opacity = to;
                if (end.HasValue)
                {
                    element.Visibility = end.Value;
                }
            };
            element.BeginAnimation(UIElement.OpacityProperty, animation);
        }
    }
}
