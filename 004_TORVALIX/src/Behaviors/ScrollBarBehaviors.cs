/*
 * Attached properties that hide a ScrollBar when idle and switch repeat buttons off at the ends of
 * a ScrollBar's range. AutoHide marks the element itself as the ScrollBar to fade, and
 * AutoHidePanel names the panel whose mouse input shows it. Whichever of the two is set second
 * calls Attach, because Attach needs both. Each feature keeps one behavior object per element in a
 * private attached property, so later changes and Detach work on the instance that subscribed. The
 * repeat-button behavior finds its ScrollBar only when the button raises Loaded, then updates
 * IsEnabled on each value change.
 */
using TORVALIX.Windows.Media.Animation;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TORVALIX.Behaviors
{
    public class ScrollBarBehaviors
    {
        /// <summary>
        /// Shared store for the element's AutoHideBehavior, read by both the AutoHide and
        /// AutoHidePanel change handlers so they fill in one instance.
        /// </summary>
        private static readonly DependencyProperty AutoHideBehaviorProperty =
            DependencyProperty.RegisterAttached("AutoHideBehavior", typeof(AutoHideBehavior),
                                                typeof(ScrollBarBehaviors), new PropertyMetadata(null));

        /// <summary>
        /// Setting this to true makes the element itself the ScrollBar that fades; false detaches
        /// and drops the stored behavior.
        /// </summary>
        private static readonly DependencyProperty AutoHideProperty =
            DependencyProperty.RegisterAttached("AutoHide", typeof(bool), typeof(ScrollBarBehaviors),
                                                new PropertyMetadata(false, OnAutoHideChanged));

        /// <summary>
        /// The panel whose preview mouse events show the ScrollBar; it is usually a different
        /// element from the ScrollBar that carries this property.
        /// </summary>
        private static readonly DependencyProperty AutoHidePanelProperty =
            DependencyProperty.RegisterAttached("AutoHidePanel", typeof(FrameworkElement), typeof(ScrollBarBehaviors),
                                                new PropertyMetadata(null, OnAutoHidePanelChanged));

        /// <summary>
        /// Holds one RepeatButtonIsEnabledBehavior per button; with no metadata its default is
        /// null, which GetOrCreateBehavior treats as "create one".
        /// </summary>
        private static readonly DependencyProperty RepeatButtonIsEnabledBehaviorProperty =
            DependencyProperty.RegisterAttached("RepeatButtonIsEnabledBehavior", typeof(RepeatButtonIsEnabledBehavior),
                                                typeof(ScrollBarBehaviors));

        /// <summary>
        /// True attaches the behavior to the button and false detaches it.
        /// </summary>
        public static readonly DependencyProperty RepeatButtonIsEnabledProperty =
            DependencyProperty.RegisterAttached("RepeatButtonIsEnabled", typeof(bool), typeof(ScrollBarBehaviors),
                                                new PropertyMetadata(false, OnRepeatButtonIsEnabledChanged));

        /// <summary>
        /// Shares the change callback with RepeatButtonIsEnabled, so changing this flag also
        /// attaches (true) or detaches (false); Invalidate reads it to choose which end of the
        /// range disables the button.
        /// </summary>
        public static readonly DependencyProperty RepeatButtonIsMinimumProperty =
            DependencyProperty.RegisterAttached("RepeatButtonIsMinimum", typeof(bool), typeof(ScrollBarBehaviors),
                                                new PropertyMetadata(false, OnRepeatButtonIsEnabledChanged));

        #region AutoHide Attached DependencyProperty

        /// <summary>
        /// Shows Value while the mouse is active over Panel and hides it once the timer goes four
        /// seconds without a restart.
        /// </summary>
        public class AutoHideBehavior
        {
            /// <summary>
            /// Countdown to hiding, restarted by mouse moves and button releases; its tick hides
            /// the bar.
            /// </summary>
            private readonly System.Windows.Threading.DispatcherTimer _hideScrollBarTimer;
            /// <summary>
            /// Set while a fade-in runs so a stream of mouse moves does not start FadeIn again for
            /// 300 ms.
            /// </summary>
            private bool _isFadingIn;

            public AutoHideBehavior()
            {
                _hideScrollBarTimer = new System.Windows.Threading.DispatcherTimer();
                _hideScrollBarTimer.Interval = TimeSpan.FromSeconds(4);
                _hideScrollBarTimer.Tick += OnHideScrollBar;
            }

            public FrameworkElement Target { get; set; }
            public ScrollBar Value { get; set; }
            public FrameworkElement Panel { get; set; }

            /// <summary>
            /// Panel must be set, since it is dereferenced here; starting the timer hides the bar
            /// four seconds after attach unless the mouse is used first.
            /// </summary>
            public void Attach()
            {
                Panel.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                Panel.PreviewMouseMove += OnPreviewMouseMove;
                Panel.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;

                _hideScrollBarTimer.Start();
            }

            /// <summary>
            /// Removes the same three handlers; Panel must still be the panel Attach subscribed to,
            /// or nothing is removed.
            /// </summary>
            public void Detach()
            {
                Panel.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                Panel.PreviewMouseMove -= OnPreviewMouseMove;
                Panel.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
            }

            /// <summary>
            /// A press shows the bar and leaves the timer stopped, so the bar stays until the next
            /// move or release restarts the countdown.
            /// </summary>
            private void OnPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
                ShowScrollBar();
            }

            /// <summary>
            /// ShowScrollBar stops the timer, so this Start begins a fresh four-second countdown on
            /// every move.
            /// </summary>
            private void OnPreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
            {
                ShowScrollBar();
                _hideScrollBarTimer.Start();
            }

            private void OnPreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
                // Releasing the button starts the countdown that a press left stopped.
                _hideScrollBarTimer.Start();
            }

            private void ShowScrollBar()
            {
                // Stopping first keeps a pending tick from hiding the bar while it is being shown.
                _hideScrollBarTimer.Stop();

                // With Minimum 0 and Maximum 100 the test passes at any value, including 0 (0 <
                // 100); it fails only when Minimum, Maximum and Value are all equal, e.g. all 0,
                // so there is nothing to scroll.
                if (!_isFadingIn)
                    if (Value.Value < Value.Maximum || Value.Value > Value.Minimum)
                    {
                        _isFadingIn = true;
                        Value.FadeIn();

                        // Clears the guard after 300 ms through AnimationHelper.Delay, after which
                        // another move can fade in again.
                        AnimationHelper.Delay(TimeSpan.FromMilliseconds(300), () => _isFadingIn = false);
                    }
            }

            /// <summary>
            /// Stops the timer so one countdown gives one hide, then calls FadeIn with 0 and 400 ms
            /// to hide the bar.
            /// </summary>
            private void OnHideScrollBar(object sender, EventArgs e)
            {
                _hideScrollBarTimer.Stop();
                Value.FadeIn(0, TimeSpan.FromMilliseconds(400));
            }
        }

        public static bool GetAutoHide(FrameworkElement target)
        {
            return (bool)target.GetValue(AutoHideProperty);
        }

        public static void SetAutoHide(FrameworkElement target, bool value)
        {
            target.SetValue(AutoHideProperty, value);
        }

        /// <summary>
        /// Non-FrameworkElement targets are ignored. When true, Value becomes the element cast to
        /// ScrollBar, which is null for other types.
        /// </summary>
        private static void OnAutoHideChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as FrameworkElement;

            if (element == null)
                return;

            AutoHideBehavior behavior = GetOrCreateBehavior(element);

            if ((bool)e.NewValue)
            {
                behavior.Value = o as ScrollBar;

                // Attach only when the panel is already known; otherwise OnAutoHidePanelChanged
                // attaches once the panel arrives.
                if (behavior.Panel != null)
                    behavior.Attach();

                element.SetValue(AutoHideBehaviorProperty, behavior);
            }
            else
            {
                if (behavior.Panel != null)
                    behavior.Detach();
                // Clearing the store means the next change builds a new behavior that has no Panel
                // or Value.
                element.SetValue(AutoHideBehaviorProperty, null);
            }
        }

        #endregion

        #region AutoHidePanel Attached DependencyProperty

        public static FrameworkElement GetAutoHidePanel(FrameworkElement target)
        {
            return (FrameworkElement)target.GetValue(AutoHidePanelProperty);
        }

        public static void SetAutoHidePanel(FrameworkElement target, FrameworkElement value)
        {
            target.SetValue(AutoHidePanelProperty, value);
        }

        /// <summary>
        /// Mirrors OnAutoHideChanged: a non-null panel is recorded and attaches only if the
        /// ScrollBar is already known.
        /// </summary>
        private static void OnAutoHidePanelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as FrameworkElement;

            if (element == null)
                return;

            AutoHideBehavior behavior = GetOrCreateBehavior(element);

            if (e.NewValue != null)
            {
                behavior.Panel = e.NewValue as FrameworkElement;

                if (behavior.Value != null)
                    behavior.Attach();

                element.SetValue(AutoHideBehaviorProperty, behavior);
            }
            else
            {
                // Detaches and clears the store only if a panel had been recorded.
                if (behavior.Panel != null)
                {
                    behavior.Detach();
                    element.SetValue(AutoHideBehaviorProperty, null);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the stored behavior or a new one; the new one is not stored here, so callers
        /// must store it to keep it.
        /// </summary>
        private static AutoHideBehavior GetOrCreateBehavior(FrameworkElement target)
        {
            return (target.GetValue(AutoHideBehaviorProperty) as AutoHideBehavior ??
                    new AutoHideBehavior { Target = target });
        }

        #region RepeatButtonIsMinimum

        /// <summary>
        /// Enables or disables Host from its parent ScrollBar's Value whenever that value changes.
        /// </summary>
        private class RepeatButtonIsEnabledBehavior
        {
            /// <summary>
            /// The ScrollBar found on Loaded; it stays null until then, so Detach checks it before
            /// unsubscribing.
            /// </summary>
            private ScrollBar _parent;

            public RepeatButtonIsEnabledBehavior(ButtonBase target)
            {
                Host = target;
            }

            public ButtonBase Host { get; set; }

            public void Attach()
            {
                Host.Loaded += OnLoaded;
            }

            public void Detach()
            {
                Host.Loaded -= OnLoaded;

                if (_parent != null)
                    _parent.ValueChanged -= OnValueChanged;
            }

            /// <summary>
            /// Waits for Loaded because the parent ScrollBar can only be looked up with
            /// TryFindParent once the button is in the visual tree; Invalidate then sets the first
            /// state.
            /// </summary>
            private void OnLoaded(object sender, RoutedEventArgs e)
            {
                _parent = Host.TryFindParent<ScrollBar>();
                _parent.ValueChanged += OnValueChanged;

                Invalidate();
            }

            private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                Invalidate();
            }

            /// <summary>
            /// In minimum mode the button is off only at exactly 0 rather than at Minimum (0 off,
            /// 0.5 on). In maximum mode it is off when Value equals a nonzero Maximum (100 of 100
            /// off), and a range whose Maximum is 0 leaves it on.
            /// </summary>
            private void Invalidate()
            {
                double v = _parent.Value;

                if ((bool)Host.GetValue(RepeatButtonIsMinimumProperty))
                {
                    // repeatButton is for minimizing the scrollbar value
                    if (v == 0)
                    {
                        Host.IsEnabled = false;
                    }
                    else
                    {
                        Host.IsEnabled = true;
                    }
                }
                else
                {
                    // repeatButton is for maximizing the scrollbar value
                    if (v != 0 && v == _parent.Maximum)
                    {
                        Host.IsEnabled = false;
                    }
                    else
                    {
                        Host.IsEnabled = true;
                    }
                }
            }
        }

        public static bool GetRepeatButtonIsEnabled(ButtonBase target)
        {
            return (bool)target.GetValue(RepeatButtonIsEnabledProperty);
        }

        public static void SetRepeatButtonIsEnabled(ButtonBase target, bool value)
        {
            target.SetValue(RepeatButtonIsEnabledProperty, value);
        }

        public static bool GetRepeatButtonIsMinimum(ButtonBase target)
        {
            return (bool)target.GetValue(RepeatButtonIsMinimumProperty);
        }

        public static void SetRepeatButtonIsMinimum(ButtonBase target, bool value)
        {
            target.SetValue(RepeatButtonIsMinimumProperty, value);
        }

        /// <summary>
        /// The cast to ButtonBase throws InvalidCastException if either property is set on any
        /// other kind of object.
        /// </summary>
        private static void OnRepeatButtonIsEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            OnRepeatButtonIsEnabledChanged((ButtonBase)o, (bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// A new value of true attaches and false detaches the button's single stored behavior.
        /// </summary>
        private static void OnRepeatButtonIsEnabledChanged(ButtonBase target, bool oldValue, bool newValue)
        {
            RepeatButtonIsEnabledBehavior behavior = GetOrCreateBehavior(target);

            if (newValue)
            {
                behavior.Attach();
            }
            else
            {
                behavior.Detach();
            }
        }

        /// <summary>
        /// The new behavior is stored in RepeatButtonIsEnabledBehaviorProperty, so later calls
        /// return the same instance, and Detach acts on the one that attached.
        /// </summary>
        private static RepeatButtonIsEnabledBehavior GetOrCreateBehavior(ButtonBase target)
        {
            var behavior = target.GetValue(RepeatButtonIsEnabledBehaviorProperty) as RepeatButtonIsEnabledBehavior;
            if (behavior == null)
            {
                behavior = new RepeatButtonIsEnabledBehavior(target);
                target.SetValue(RepeatButtonIsEnabledBehaviorProperty, behavior);
            }
            return behavior;
        }

        #endregion
    }
}
