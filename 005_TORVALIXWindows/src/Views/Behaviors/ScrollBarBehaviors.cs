/*
 * Lets a ScrollBar fade in while the mouse is pressed or moved over a separate panel and fade out
 * after two seconds without input. AutoHide on the scroll bar supplies Value and AutoHidePanel
 * supplies the panel; the behavior attaches once both are set, in either order. The behavior
 * object is kept per element in a private attached property so both callbacks share it. Input is
 * ignored while a stylus is over the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using TORVALIX.Windows.Media.Animation;

namespace TORVALIX.Windows.Views.Behaviors
{
	public class ScrollBarBehaviors
	{
		private static readonly DependencyProperty AutoHideBehaviorProperty =
			DependencyProperty.RegisterAttached("AutoHideBehavior", typeof (AutoHideBehavior),
			                                    typeof (ScrollBarBehaviors), new PropertyMetadata(null));

		private static readonly DependencyProperty AutoHideProperty =
			DependencyProperty.RegisterAttached("AutoHide", typeof (bool), typeof (ScrollBarBehaviors),
			                                    new PropertyMetadata(false, OnAutoHideChanged));

		private static readonly DependencyProperty AutoHidePanelProperty =
			DependencyProperty.RegisterAttached("AutoHidePanel", typeof (FrameworkElement), typeof (ScrollBarBehaviors),
			                                    new PropertyMetadata(null, OnAutoHidePanelChanged));

		/// <summary>
		/// Owns the hide timer and the panel's mouse handlers for one scroll bar.
		/// </summary>
		public class AutoHideBehavior
		{
			private DispatcherTimer _hideScrollBarTimer;
			/// <summary>
			/// Stays true for 300 ms after a fade-in starts, so repeated mouse moves do not restart
			/// the animation.
			/// </summary>
			private bool _isFadingIn;

			#region Properties
			public FrameworkElement Target { get; set; }

			public ScrollBar Value { get; set; }

			public FrameworkElement Panel { get; set; }
			#endregion

            /// <summary>
            /// The timer is created here but started on Attach, so a newly attached bar fades out
            /// two seconds later unless there is input.
            /// </summary>
            public AutoHideBehavior()
            {
                _hideScrollBarTimer = new DispatcherTimer();
                _hideScrollBarTimer.Interval = TimeSpan.FromSeconds(2);
                _hideScrollBarTimer.Tick += new EventHandler(OnHideScrollBar);
            }

		    public void Attach()
            {
				Panel.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
				Panel.PreviewMouseMove += OnPreviewMouseMove;
				Panel.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
				_hideScrollBarTimer.Start();
			}

			public void Detach()
			{
				Panel.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
				Panel.PreviewMouseMove -= OnPreviewMouseMove;
				Panel.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
			}

			private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
			{
				// Pressing stops the timer through ShowScrollBar without restarting it, so the bar
				// stays shown while the button is held until a move or release.
				if (!System.Windows.Application.Current.MainWindow.IsStylusOver)
					ShowScrollBar();
			}

			private void OnPreviewMouseMove(object sender, MouseEventArgs e)
			{
				if (!System.Windows.Application.Current.MainWindow.IsStylusOver)
				{
					ShowScrollBar();
					// ShowScrollBar has just stopped the timer, so this restarts the full two
					// seconds: moves at 0 s and 1.5 s hide the bar at 3.5 s.
					_hideScrollBarTimer.Start();
				}
			}

			private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
			{
				_hideScrollBarTimer.Start();
			}

			private void ShowScrollBar()
			{
				_hideScrollBarTimer.Stop();

				if (_isFadingIn)
					return;

				// True only when Maximum ≤ Value ≤ Minimum, e.g. Minimum = Maximum = 0 with Value
				// 0, when there is no range to scroll.
				if ((Value.Value >= Value.Maximum) && (Value.Value <= Value.Minimum))
					return;

				// Hidden or collapsed bars are left alone.
				if (Value.Visibility != Visibility.Visible)
					return;

				_isFadingIn = true;

				AnimationHelper.FadeIn(Value);

				// Clears the guard after 300 ms so later input can fade the bar in again.
				AnimationHelper.Delay(TimeSpan.FromMilliseconds(300), () => { _isFadingIn = false; });
			}

			private void OnHideScrollBar(object sender, EventArgs e)
			{
				// Stopping makes each start of the timer produce one fade-out only.
				_hideScrollBarTimer.Stop();

				if (Value.Visibility != Visibility.Visible)
					return;

				AnimationHelper.FadeOut(Value, duration: TimeSpan.FromMilliseconds(400));
			}
		}

		#region AutoHide
		public static bool GetAutoHide(FrameworkElement target)
		{
			return (bool) target.GetValue(AutoHideProperty);
		}

		public static void SetAutoHide(FrameworkElement target, bool value)
		{
			target.SetValue(AutoHideProperty, value);
		}

		private static void OnAutoHideChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var element = o as FrameworkElement;
			if (element == null)
				return;

			// True sets the scroll bar as Value and attaches only if a panel is already known;
			// false detaches and clears the stored behavior.
			var behavior = GetOrCreateBehavior(element);

			if ((bool) e.NewValue)
			{
				behavior.Value = o as ScrollBar;
				if (behavior.Panel != null)
					behavior.Attach();

				element.SetValue(AutoHideBehaviorProperty, behavior);
			}
			else
			{
				behavior.Detach();
				element.SetValue(AutoHideBehaviorProperty, null);
			}
		}

		#endregion

		#region AutoHidePanel
		public static FrameworkElement GetAutoHidePanel(FrameworkElement target)
		{
			return (FrameworkElement) target.GetValue(AutoHidePanelProperty);
		}

		public static void SetAutoHidePanel(FrameworkElement target, FrameworkElement value)
		{
			target.SetValue(AutoHidePanelProperty, value);
		}

		private static void OnAutoHidePanelChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var element = o as FrameworkElement;
			if (element == null)
				return;

			// Clearing the panel detaches only if one was set, which keeps Detach from using a
			// null Panel.
			var behavior = GetOrCreateBehavior(element);

			if (e.NewValue != null)
			{
				behavior.Panel = e.NewValue as FrameworkElement;
				if (behavior.Value != null)
					behavior.Attach();

				element.SetValue(AutoHideBehaviorProperty, behavior);
			}
			else
			{
				if (behavior.Panel != null)
				{
					behavior.Detach();
					element.SetValue(AutoHideBehaviorProperty, null);
				}
			}
		}
		#endregion

		/// <summary>
		/// Returns the stored behavior or a new one for this target; the caller stores a new one.
		/// </summary>
		private static AutoHideBehavior GetOrCreateBehavior(FrameworkElement target)
		{
			var behavior = target.GetValue(AutoHideBehaviorProperty) as AutoHideBehavior;
			if (behavior == null)
				behavior = new AutoHideBehavior {Target = target};
			return behavior;
		}
	}
}
