using System.Windows.Media;

namespace TORVALIX.Data.Documents.Rendering
{
    /// <summary>
    /// Font, spacing and colours used to lay out and draw flow (reflowable) text.
    /// </summary>
    public struct FlowRenderingSettings
    {
        /// <summary>
        /// The settings a book opens with: dark text on white.
        /// </summary>
        public static readonly FlowRenderingSettings DefaultSettings =
            new FlowRenderingSettings(new FontFamily("Georgia"), 1.3, 16.0, Colors.Black, Colors.White);

        public FlowRenderingSettings(FontFamily font, double lineSpacing, double fontSize, Color foreground, Color background)
            : this()
        {
            Font = font;
            LineSpacing = lineSpacing;
            FontSize = fontSize;
            Foreground = foreground;
            Background = background;
        }

        /// <summary>
        /// Body text font.
        /// </summary>
        public FontFamily Font { get; private set; }

        /// <summary>
        /// Line height in ems.
        /// </summary>
        public double LineSpacing { get; private set; }

        /// <summary>
        /// Body text size.
        /// </summary>
        public double FontSize { get; private set; }

        /// <summary>
        /// Text colour.
        /// </summary>
        public Color Foreground { get; private set; }

        /// <summary>
        /// Page colour.
        /// </summary>
        public Color Background { get; private set; }

        /// <summary>
        /// True when the two settings lay text out differently (font, size or spacing); colours
        /// alone do not change pagination.
        /// </summary>
        public static bool DifferInPaginationSettings(FlowRenderingSettings a, FlowRenderingSettings b)
        {
            return !Equals(a.Font, b.Font) || a.FontSize != b.FontSize || a.LineSpacing != b.LineSpacing;
        }

        public static bool operator ==(FlowRenderingSettings a, FlowRenderingSettings b)
        {
            return !DifferInPaginationSettings(a, b) && a.Foreground == b.Foreground && a.Background == b.Background;
        }

        public static bool operator !=(FlowRenderingSettings a, FlowRenderingSettings b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is FlowRenderingSettings && this == (FlowRenderingSettings)obj;
        }

        public override int GetHashCode()
        {
            return FontSize.GetHashCode() ^ LineSpacing.GetHashCode() ^ Foreground.GetHashCode() ^ Background.GetHashCode();
        }
    }
}
