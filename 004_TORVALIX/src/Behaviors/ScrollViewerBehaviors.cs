/*
 * Attached behaviors for scrolling content. OpacityFallOff sets a horizontal gradient opacity mask
 * on an element to fade whichever edges still have content beyond them, based on where a given
 * ScrollBar's value sits. PagingCommandBehavior watches a ScrollViewer and, when it reaches the
 * bottom, runs an ICommand with the next page number. Each keeps its behavior object in a private
 * attached property so that setting the public property back to null detaches the same instance
 * that attached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace TORVALIX.Behaviors
{
    public static class ScrollViewerBehaviors
    {
        /// <summary>
        /// Store for the element's OpacityFallOffBehavior; a null entry makes
        /// GetOrCreateOpacityFallOffBehavior build a new one.
        /// </summary>
        private static readonly DependencyProperty OpacityFallOffBehaviorProperty =
            DependencyProperty.RegisterAttached("OpacityFallOffBehavior", typeof(OpacityFallOffBehavior),
                                                typeof(ScrollViewerBehaviors), new PropertyMetadata(null));

        /// <summary>
        /// Set on the element to be masked; the value is the ScrollBar whose position decides which
        /// edges fade.
        /// </summary>
        private static readonly DependencyProperty OpacityFallOffProperty =
            DependencyProperty.RegisterAttached("OpacityFallOff", typeof(ScrollBar),
                                                typeof(ScrollViewerBehaviors), new PropertyMetadata(OnOpacityFallOffChanged));

        /// <summary>
        /// Store for the ScrollViewer's PagingCommandBehaviorBehavior.
        /// </summary>
        private static readonly DependencyProperty PagingCommandBehaviorBehaviorProperty =
            DependencyProperty.RegisterAttached("PagingCommandBehaviorBehavior", typeof(PagingCommandBehaviorBehavior),
                                                typeof(ScrollViewerBehaviors), new PropertyMetadata(null));

        /// <summary>
        /// The command is asked and run with page numbers starting at 1.
        /// </summary>
        private static readonly DependencyProperty PagingCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("PagingCommandBehavior", typeof(ICommand),
                                                typeof(ScrollViewerBehaviors), new PropertyMetadata(OnPagingCommandBehaviorChanged));


        #region OpacityFallOff Attached DependencyProperty

        /// <summary>
        /// Rebuilds Target's opacity mask each time the ScrollBar loads or changes value.
        /// </summary>
        public class OpacityFallOffBehavior
        {
            public FrameworkElement Target { get; set; }
            public ScrollBar Value { get; set; }

            /// <summary>
            /// Listening to Loaded as well as ValueChanged gives the mask its first state before
            /// any scrolling; a null Value subscribes to nothing.
            /// </summary>
            public void Attach()
            {
                if (Value != null)
                {
                    Value.ValueChanged += OnValueChanged;
                    Value.Loaded += OnLoaded;
                }
            }

            public void Detach()
            {
                if (Value != null)
                {
                    Value.ValueChanged -= OnValueChanged;
                    Value.Loaded -= OnLoaded;
                }
            }

            private void OnLoaded(object sender, RoutedEventArgs e)
            {
                UpdateMask();
            }

            private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                UpdateMask();
            }

            /// <summary>
            /// The gradient runs left to right across Target, and width is the fraction of it that
            /// fades. At value 0 with width 0.07 the stops are black at 0 and 0.93 and transparent
            /// at 0.98, so only the right edge fades; beyond the last stop the brush's default Pad
            /// spread keeps it transparent.
            /// </summary>
            private void UpdateMask()
            {
                var target = Target;
                if (target != null)
                {
                    // Uses the ScrollBar's width, not Target's: under 1000 pixels fades 7 percent
                    // of the width, otherwise 5 percent.
                    double width = Value.ActualWidth < 1000 ? .07 : .05;
                    var opacityMask = new LinearGradientBrush
                    {
                        StartPoint = new System.Windows.Point(0, 0),
                        EndPoint = new System.Windows.Point(1, 0)
                    };

                    // Zero is tested before Maximum, so a ScrollBar whose Maximum is 0 gets the
                    // right-edge fade only.
                    if (Value.Value == 0)
                    {
                        opacityMask.GradientStops.Add(new GradientStop { Offset = 0.0, Color = Colors.Black });
                        opacityMask.GradientStops.Add(new GradientStop { Offset = 1.0 - width, Color = Colors.Black });
                        opacityMask.GradientStops.Add(new GradientStop { Offset = 1.0 - width + 0.05, Color = Colors.Transparent });
                    }
                    else if (Value.Value == Value.Maximum)
                    {
                        // At the maximum the left edge fades: transparent at 0.02 and black from
                        // 0.07 to 1.0 for width 0.07.
                        opacityMask.GradientStops.Add(new GradientStop { Offset = width - 0.05, Color = Colors.Transparent });
                        opacityMask.GradientStops.Add(new GradientStop { Offset = width, Color = Colors.Black });
                        opacityMask.GradientStops.Add(new GradientStop { Offset = 1.0, Color = Colors.Black });
                    }
                    else
                    {
                        // Between the ends both edges fade, combining the two single-edge cases.
                        opacityMask.GradientStops.Add(new GradientStop { Offset = width - 0.05, Color = Colors.Transparent });
                        opacityMask.GradientStops.Add(new GradientStop { Offset = width, Color = Colors.Black });
                        opacityMask.GradientStops.Add(new GradientStop { Offset = 1.0 - width, Color = Colors.Black });
                        opacityMask.GradientStops.Add(new GradientStop { Offset = 1.0 - width + 0.05, Color = Colors.Transparent });
                    }
                    // A new brush is built on every call and replaces the previous mask.
                    Target.OpacityMask = opacityMask;
                }
            }
        }

        public static ScrollBar GetOpacityFallOff(FrameworkElement target)
        {
            return (ScrollBar)target.GetValue(OpacityFallOffProperty);
        }

        public static void SetOpacityFallOff(FrameworkElement target, ScrollBar value)
        {
            target.SetValue(OpacityFallOffProperty, value);
        }

        /// <summary>
        /// A non-null ScrollBar is stored and attached; null clears the store and detaches from the
        /// current ScrollBar.
        /// </summary>
        private static void OnOpacityFallOffChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as FrameworkElement;
            var behavior = GetOrCreateOpacityFallOffBehavior(element);

            if (e.NewValue != null)
            {
                behavior.Value = (ScrollBar)e.NewValue;

                element.SetValue(OpacityFallOffBehaviorProperty, behavior);
                behavior.Attach();
            }
            else
            {
                element.SetValue(OpacityFallOffBehaviorProperty, null);
                behavior.Detach();
            }
        }

        /// <summary>
        /// The new behavior is not stored here; OnOpacityFallOffChanged stores it when a ScrollBar
        /// is set.
        /// </summary>
        private static OpacityFallOffBehavior GetOrCreateOpacityFallOffBehavior(FrameworkElement target)
        {
            var behavior = target.GetValue(OpacityFallOffBehaviorProperty) as OpacityFallOffBehavior;
            if (behavior == null)
            {
                behavior = new OpacityFallOffBehavior();
                behavior.Target = target;
            }
            return behavior;
        }
        #endregion

        #region PagingCommandBehavior
        /// <summary>
        /// Runs Value with an increasing page number each time Target is scrolled to the bottom and
        /// the command allows it.
        /// </summary>
        public class PagingCommandBehaviorBehavior
        {
			/// <summary>
			/// Only ever grows; a new behavior, made after a detach clears the store, starts again
			/// at 0, so its first page is 1.
			/// </summary>
			int _currentPage;
            public ScrollViewer Target { get; set; }
            public ICommand Value { get; set; }

            /// <summary>
            /// Target must be set; each call adds one ScrollChanged handler, which is why the
            /// change callback attaches only on a null-to-non-null change.
            /// </summary>
            public void Attach()
            {
                Target.ScrollChanged += OnScrollChanged;
            }

            public void Detach()
            {
                Target.ScrollChanged -= OnScrollChanged;
            }

            private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
            {
                // Compares the offset against the largest reachable offset, so fractional sizes
                // still register the bottom.
                var isBottom = e.VerticalOffset >= e.ExtentHeight - e.ViewportHeight;
                // CanExecute is asked about the next page before the counter moves; with
                // _currentPage 2 it asks for 3 and, if allowed, executes 3. Content shorter than
                // the viewport counts as bottom (extent 300, viewport 500: 0 ≥ -200), so
                // CanExecute is what stops repeated paging.
                if (isBottom && Value.CanExecute(_currentPage + 1))
                {
                    _currentPage++;
                    Value.Execute(_currentPage);
                }
            }
        }

        public static ICommand GetPagingCommandBehavior(ScrollViewer target)
        {
            return (ICommand)target.GetValue(PagingCommandBehaviorProperty);
        }

        public static void SetPagingCommandBehavior(ScrollViewer target, ICommand value)
        {
            target.SetValue(PagingCommandBehaviorProperty, value);
        }

        private static void OnPagingCommandBehaviorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var element = o as ScrollViewer;
            var behavior = GetOrCreatePagingCommandBehaviorBehavior(element);

            // Only a null to non-null change attaches and only a non-null to null change detaches;
            // swapping one command for another updates Value to the new command.
            if (e.NewValue != null)
            {
                behavior.Value = (ICommand)e.NewValue;

                element.SetValue(PagingCommandBehaviorBehaviorProperty, behavior);
                if (e.OldValue == null)
                    behavior.Attach();
            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                element.SetValue(PagingCommandBehaviorBehaviorProperty, null);
                behavior.Detach();
            }
        }

        /// <summary>
        /// Builds but does not store a new behavior; OnPagingCommandBehaviorChanged stores it when
        /// a command is set.
        /// </summary>
        private static PagingCommandBehaviorBehavior GetOrCreatePagingCommandBehaviorBehavior(ScrollViewer target)
        {
            var behavior = target.GetValue(PagingCommandBehaviorBehaviorProperty) as PagingCommandBehaviorBehavior;
            if (behavior == null)
            {
                behavior = new PagingCommandBehaviorBehavior();
                behavior.Target = target;
            }
            return behavior;
        }
        #endregion
    }
}
