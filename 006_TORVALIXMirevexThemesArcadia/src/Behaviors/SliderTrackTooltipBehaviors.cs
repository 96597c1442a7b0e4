/*
 * Adds an attached "SliderTrackTooltip" property, set on a slider's track Border, whose value is a
 * Grid that shows a hover tooltip with a page number. The owning Slider is read from the Border's
 * TemplatedParent, so it is found only when the Border is part of a Slider's template. Once the
 * track has loaded, the Grid's first child is taken as the tooltip visual and its second child as
 * the page TextBlock. From then on, mouse enter, move and leave show the Grid, move it and hide
 * it, and write the page under the pointer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TORVALIX.Mirevex.Themes.Arcadia.Behaviors
{
    public static class SliderTrackTooltipBehaviors
    {
        private static readonly DependencyProperty SliderTrackTooltipBehaviorProperty =
            DependencyProperty.RegisterAttached("SliderTrackTooltipBehavior", typeof(SliderTrackTooltipBehavior), typeof(SliderTrackTooltipBehaviors), new PropertyMetadata(null));

        private static readonly DependencyProperty SliderTrackTooltipProperty =
            DependencyProperty.RegisterAttached("SliderTrackTooltip", typeof(Grid), typeof(SliderTrackTooltipBehaviors), new PropertyMetadata(OnSliderTrackTooltipChanged));

        public static Grid GetSliderTrackTooltip(FrameworkElement target)
        {
            return (Grid)target.GetValue(SliderTrackTooltipProperty);
        }

        public static void SetSliderTrackTooltip(FrameworkElement target, Grid tooltip)
        {
            target.SetValue(SliderTrackTooltipProperty, tooltip);
        }

        /// <summary>
        /// A null Grid detaches and any other Grid attaches. The new Grid is passed on, but it is
        /// used only if a behavior has to be created.
        /// </summary>
        private static void OnSliderTrackTooltipChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var frameworkElement = o as Border;
            var tooltipContainer = e.NewValue as Grid;
            var behavior = GetOrCreateBehavior(frameworkElement, tooltipContainer);

            if (tooltipContainer != null)
            {
                behavior.Attach();
                frameworkElement.SetValue(SliderTrackTooltipBehaviorProperty, behavior);
            }
            else
            {
                behavior.Detach();
                frameworkElement.SetValue(SliderTrackTooltipBehaviorProperty, null);
            }
        }

        /// <summary>
        /// Track, Slider and TooltipContainer are captured only when the behavior is first created.
        /// A later, different Grid is not applied to a behavior that already exists.
        /// </summary>
        private static SliderTrackTooltipBehavior GetOrCreateBehavior(Border track, Grid tooltipContainer)
        {
            var behavior = track.GetValue(SliderTrackTooltipBehaviorProperty) as SliderTrackTooltipBehavior;

            if (behavior == null)
            {
                behavior = new SliderTrackTooltipBehavior();
                behavior.Track = track;
                behavior.Slider = track.TemplatedParent as Slider;
                behavior.TooltipContainer = tooltipContainer;
            }
            return behavior;
        }

        public class SliderTrackTooltipBehavior
        {
            public Border Track;
            public Slider Slider;
            public Grid TooltipContainer;
            public FrameworkElement Tooltip;
            public double TooltipWidth;
            public TextBlock PageNumberTextBlock;

            public void Attach()
            {
                Track.Loaded += Track_Loaded;
            }

            public void Detach()
            {
                Track.Loaded -= Track_Loaded;
                Track.MouseEnter -= OnMouseEnter;
                Track.MouseLeave -= OnMouseLeave;
            }

            /// <summary>
            /// Children are read on Loaded, so by then the Grid must hold at least two children:
            /// index 0 a FrameworkElement and index 1 a TextBlock.
            /// </summary>
            void Track_Loaded(object sender, RoutedEventArgs e)
            {
                Tooltip = TooltipContainer.Children[0] as FrameworkElement;
                // DesiredSize includes margins, so subtracting them leaves the visual width. For
                // example, desired width 60 with side margins 5 and 5 gives 50. This width is used
                // to centre the tooltip on the pointer.
                TooltipWidth = Tooltip.DesiredSize.Width - Tooltip.Margin.Left - Tooltip.Margin.Right;
                PageNumberTextBlock = TooltipContainer.Children[1] as TextBlock;

                Track.MouseEnter += OnMouseEnter;
                Track.MouseMove += OnMouseMove;
                Track.MouseLeave += OnMouseLeave;
            }

            /// <summary>
            /// Showing and hiding use Opacity, so the Grid keeps its place in layout and only turns
            /// transparent.
            /// </summary>
            void OnMouseEnter(object sender, MouseEventArgs e)
            {
                TooltipContainer.Opacity = 1.0;
                UpdateTooltip(e);
            }

            void OnMouseLeave(object sender, MouseEventArgs e)
            {
                TooltipContainer.Opacity = 0.0;
            }

            void OnMouseMove(object sender, MouseEventArgs e)
            {
                UpdateTooltip(e);
            }

            void UpdateTooltip(MouseEventArgs e)
            {
                var mouseX = e.GetPosition(Track).X;

                SetPosition(mouseX);
                SetPage(mouseX);
            }

            /// <summary>
            /// The left margin puts the tooltip's centre under the pointer: with TooltipWidth 50
            /// and mouseX 120 the left margin is 95.
            /// </summary>
            void SetPosition(double mouseX)
            {
                TooltipContainer.Margin = new Thickness(mouseX - (TooltipWidth / 2.0), 0, 0, 0);
            }

            /// <summary>
            /// The page is the pointer's fraction of the track width times Slider.Maximum, cast to
            /// int; Minimum is not used. Example: X 150 on a 300-wide track with Maximum 41 gives
            /// 20.5, shown as 20.
            /// </summary>
            void SetPage(double mouseX)
            {
                var sliderValue = mouseX / Track.ActualWidth;
                var page = (int)(sliderValue * Slider.Maximum);

                PageNumberTextBlock.Text = page.ToString();
            }
        }
    }
}
