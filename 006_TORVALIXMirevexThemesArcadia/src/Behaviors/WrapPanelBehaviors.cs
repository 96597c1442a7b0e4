/*
 * Adds an attached "BannerDisplayBehavior" flag for a WrapPanel. On each size change it shows as
 * many children as fit in one row and stretches the visible ones to fill the width. A second
 * attached int, "MinimumDisplayedItems", sets how many children stay visible even when they do not
 * fit. The change callback stores a per-panel BannerDisplayBehaviorBehavior in a private attached
 * property, then detaches and reattaches it, so SizeChanged is hooked at most once. Enabling the
 * flag also limits the panel's width to between 768 and 1750.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TORVALIX.Mirevex.Themes.Arcadia.Behaviors
{
    public class WrapPanelBehaviors
    {
        public class BannerDisplayBehaviorBehavior
        {
            private const double _minWidth = 768;
            private const double _maxWidth = 1750;
            public WrapPanel Target { get; set; }
            public bool Value { get; set; }

            public void Attach()
            {
                if (Value)
                {
                    Target.SizeChanged += Target_SizeChanged;
                    Target.MinWidth = _minWidth;
                    Target.MaxWidth = _maxWidth;
                }
            }

            /// <summary>
            /// Detach removes the handler whatever Value is, and MinWidth and MaxWidth stay as
            /// Attach set them.
            /// </summary>
            public void Detach()
            {
                Target.SizeChanged -= Target_SizeChanged;
            }

            /// <summary>
            /// Only horizontal panels are handled. The first pass walks the children in order and
            /// collapses or shows each one. The second pass sizes every child in proportion to its
            /// minimum width.
            /// </summary>
            private void Target_SizeChanged(Object sender, SizeChangedEventArgs e)
            {
                var children = Target.Children;

                var minimumDisplayedItems = GetMinimumDisplayedItems(Target);

                if (Target.Orientation == Orientation.Horizontal)
                {
                    // The usable width is ActualWidth less 2 and less the panel's own side
                    // margins.
                    var availableWidth = Target.ActualWidth - 2 - (Target.Margin.Left + Target.Margin.Right);
                    double requiredWidth = 0;
                    double actualMinWidth = 0;
                    double totalMargins = 0;
                    var itemsDisplayed = 0;
                    double childMinWidth;

                    foreach (FrameworkElement child in children)
                    {
                        childMinWidth = GetActualMinWidth(child);
                        requiredWidth += childMinWidth;

                        // The running total also grows for collapsed children, so once one child
                        // overflows, later ones overflow too, unless the minimum count keeps them
                        // visible. Example: usable 1000, three children each 400 including
                        // margins, minimum 1: the totals are 400, 800 and 1200, so only the third
                        // is collapsed.
                        if (requiredWidth > availableWidth && minimumDisplayedItems <= itemsDisplayed)
                        {
                            child.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            actualMinWidth += childMinWidth;
                            itemsDisplayed += 1;
                            totalMargins += child.Margin.Left + child.Margin.Right;
                            child.Visibility = Visibility.Visible;
                        }
                    }

                    // The margins of the visible children are taken out, so the Widths set next
                    // cover only content.
                    availableWidth -= totalMargins;

                    foreach (FrameworkElement child in children)
                    {
                        // Every child, collapsed or not, gets its share of the visible children's
                        // minimum-width total applied to the remaining width. In the example with
                        // zero margins, each child gets 400 / 800 × 1000 = 500.
                        child.Width = GetActualMinWidth(child) / actualMinWidth * availableWidth;
                    }
                }
            }

            private Double GetActualMinWidth(FrameworkElement element)
            {
                return element.MinWidth + element.Margin.Left + element.Margin.Right;
            }
        }

        /// <summary>
        /// Registered without metadata, so the default is 0; when nothing is set, every child that
        /// does not fit is collapsed.
        /// </summary>
        private static readonly DependencyProperty MinimumDisplayedItemsProperty = DependencyProperty.RegisterAttached("MinimumDisplayedItems", typeof(int), typeof(WrapPanelBehaviors));

        public static int GetMinimumDisplayedItems(WrapPanel target)
        {
            return (int)target.GetValue(MinimumDisplayedItemsProperty);
        }

        public static void SetMinimumDisplayedItems(WrapPanel target, int value)
        {
            target.SetValue(MinimumDisplayedItemsProperty, value);
        }

        private static readonly DependencyProperty BannerDisplayBehaviorBehaviorProperty =
            DependencyProperty.RegisterAttached("BannerDisplayBehaviorBehavior", typeof(BannerDisplayBehaviorBehavior), typeof(WrapPanelBehaviors), new PropertyMetadata(null));

        private static readonly DependencyProperty BannerDisplayBehaviorProperty =
            DependencyProperty.RegisterAttached("BannerDisplayBehavior", typeof(bool), typeof(WrapPanelBehaviors), new PropertyMetadata(OnBannerDisplayBehaviorChanged));

        public static bool GetBannerDisplayBehavior(WrapPanel target)
        {
            return (bool)target.GetValue(BannerDisplayBehaviorProperty);
        }

        public static void SetBannerDisplayBehavior(WrapPanel target, bool value)
        {
            target.SetValue(BannerDisplayBehaviorProperty, value);
        }

        private static void OnBannerDisplayBehaviorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var wrapPanel = o as WrapPanel;

            var behavior = GetOrCreateBannerDisplayBehaviorBehavior(wrapPanel);

            if (e.NewValue != null)
            {
                // Value is set before Detach and Attach, so Attach sees the new flag. Setting
                // false only detaches, since Attach hooks nothing then.
                behavior.Value = (bool)e.NewValue;
                wrapPanel.SetValue(BannerDisplayBehaviorBehaviorProperty, behavior);
                behavior.Detach();
                behavior.Attach();
            }
            else
            {
                wrapPanel.SetValue(BannerDisplayBehaviorBehaviorProperty, null);
                behavior.Detach();
            }
        }

        /// <summary>
        /// Returns the stored behavior, or a new one bound to target; the caller stores new ones.
        /// </summary>
        private static BannerDisplayBehaviorBehavior GetOrCreateBannerDisplayBehaviorBehavior(WrapPanel target)
        {
            var behavior = target.GetValue(BannerDisplayBehaviorBehaviorProperty) as BannerDisplayBehaviorBehavior;

            if (behavior == null)
            {
                behavior = new BannerDisplayBehaviorBehavior
                {
                    Target = target
                };
            }

            return behavior;
        }
    }
}
