/*
 * A search box that debounces typing before publishing text through the FilterText dependency
 * property. Each text change restarts a 500 ms DispatcherTimer, and the tick copies the box's text
 * into FilterText, so bindings see only the settled query. The constructor also wires up the clear
 * button (clear, then refocus after a delay), fades the clear panel in and out, and shows or hides
 * the special keyboard on focus. A first click only focuses the box, and keyboard focus selects
 * existing text. On dual-screen platforms the search grid's width is set from the master scale.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TORVALIX.Windows.Controls;
using TORVALIX.Configuration;
using TORVALIX.Windows.Media.Animation;
using TORVALIX.Windows;

namespace TORVALIX.Mirevex.Windows.Views.Shared
{
    public partial class SearchControl : UserControl
    {
        /// <summary>
        /// Created at the end of the constructor; the handlers that use it run only after the
        /// constructor returns.
        /// </summary>
        private DispatcherTimer searchTimer;
        #region Dependency properties
        /// <summary>
        /// Written only by the timer tick, so it lags typing by the debounce interval.
        /// </summary>
        public static readonly DependencyProperty FilterTextProperty =
            DependencyProperty.Register("FilterText", typeof(string), typeof(SearchControl));
        #endregion

        #region Properties
        public string FilterText
        {
            get { return (string)GetValue(FilterTextProperty); }
            set { SetValue(FilterTextProperty, value); }
        }
        /// <summary>
        /// A plain property with no change notification; it reaches the box only when UpdateToolTip
        /// is called.
        /// </summary>
        public string SearchTooltip { get; set; }
        #endregion

        public SearchControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because SearchGrid exists only once the XAML is
            // loaded.
            RecalculateSearchWidth();

            // Set up the click and focus events
            this.ClearButton.Click +=
                delegate(object sender, RoutedEventArgs e)
                {
                    // Clear the text
                    this.SearchBox.Clear();
                    // Give the search box focus after a little delay
                    AnimationHelper.Delay(TimeSpan.FromMilliseconds(500), () => this.SearchBox.Focus());
                };
            // GotFocus bubbles, so focus on any element inside the control, including SearchBox,
            // shows the keyboard.
            this.GotFocus +=
                delegate(object sender, RoutedEventArgs e)
                {
                    DualScreenSwitchHelper.ShowHideSpecialKeyboard(true);
                };
            // If we lose focus hide the keyboard
            this.LostFocus +=
                delegate(object sender, RoutedEventArgs e)
                {
                    DualScreenSwitchHelper.ShowHideSpecialKeyboard(false);
                };
            this.SearchBox.TextChanged +=
                delegate(object sender, TextChangedEventArgs e)
                {
                    // Restart the timer
                    this.searchTimer.Stop();
                    // Stop then Start resets the interval, so FilterText updates 500 ms after the
                    // last keystroke. For example, keys at 0, 200 and 400 ms lead to a single
                    // update at 900 ms.
                    this.searchTimer.Start();
                    // Show the clear button if there's text
                    if (this.SearchBox.Text.Length > 0)
                    {
                        // Checking IsHitTestVisible keeps FadeIn from running again on every
                        // keystroke while the panel is hit-testable.
                        if (!this.ClearPanel.IsHitTestVisible)
                        {
                            AnimationHelper.FadeIn(ClearPanel);
                        }
                    }
                    else
                    {
                        // Runs on every change that leaves the box empty, with no check like the
                        // one used for fading in.
                        AnimationHelper.FadeOut(ClearPanel, 0, TimeSpan.FromMilliseconds(300), TimeSpan.Zero, Visibility.Collapsed);
                    }
                };
            this.SearchBox.PreviewMouseLeftButtonDown +=
                delegate(object sender, MouseButtonEventArgs e)
                {
                    // Marking the event handled stops the TextBox's own mouse-down handling, so
                    // the first click only focuses. The focus call raises GotKeyboardFocus, which
                    // selects the text without a caret click undoing the selection.
                    if (SearchBox.Focusable && !SearchBox.IsFocused)
                    {
                        SearchBox.Focus();
                        e.Handled = true;
                    }
                };
            // If the focus is gained via the keyboard select all the text
            this.SearchBox.GotKeyboardFocus +=
                delegate(object sender, KeyboardFocusChangedEventArgs e)
                {
                    // After the clear button path the text is empty, so refocusing selects
                    // nothing.
                    if (this.SearchBox.Text.Length > 0)
                    {
                        SearchBox.SelectAll();
                    }
                };
            this.searchTimer = new DispatcherTimer();
            this.searchTimer.Interval = TimeSpan.FromMilliseconds(500);
            this.searchTimer.Tick +=
                delegate(object sender, EventArgs e)
                {
                    // Stopping inside the tick makes the timer fire once per burst of typing.
                    this.searchTimer.Stop();
                    this.FilterText = this.SearchBox.Text;
                };
        }

        public void RecalculateSearchWidth()
        {
            // On platforms without dual-screen support, the width from the XAML is left unchanged.
            if (Platform.Instance.SupportsDualScreen)
            {
                // Tested highest first. For example, scale 1.4 gives 150, scale 1.2 gives 180, and
                // exactly 1.0 gives 200.
                if (UiState.Instance.MasterScale >= 1.5)
                {
                    this.SearchGrid.Width = 80;
                }
                else if (UiState.Instance.MasterScale >= 1.3)
                {
                    this.SearchGrid.Width = 150;
                }
                else if (UiState.Instance.MasterScale > 1)
                {
                    this.SearchGrid.Width = 180;
                }
                else
                {
                    this.SearchGrid.Width = 200;
                }
            }
        }
        public void UpdateToolTip()
        {
            // Copies the current value only, so later changes to SearchTooltip need another call.
            this.SearchBox.ToolTip = this.SearchTooltip;
        }
    }
}
