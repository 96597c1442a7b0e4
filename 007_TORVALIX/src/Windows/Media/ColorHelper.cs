using System.Windows.Media;

namespace TORVALIX.Windows.Media
{
    /// <summary>
    /// Colour helpers for code that builds brushes from colour strings.
    /// </summary>
    public static class ColorHelper
    {
        /// <summary>
        /// Converts a colour string ("#rrggbb", "#aarrggbb" or a colour name) into a colour.
        /// </summary>
        public static Color ConvertFromString(string value)
        {
            return (Color)ColorConverter.ConvertFromString(value);
        }
    }
}
