using System.Windows.Media;

namespace TORVALIX.Data.Documents.Rendering.Epub
{
    /// <summary>
    /// Colour conversions for the HTML that the EPUB renderer prepares.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// The colour as a CSS colour "#rrggbb" (alpha is dropped).
        /// </summary>
        public static string ToHtmlColor(this Color color)
        {
            return string.Format("#{0:x2}{1:x2}{2:x2}", color.R, color.G, color.B);
        }
    }
}
