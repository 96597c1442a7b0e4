using System;
using System.Linq;
using System.Windows.Media;

namespace TORVALIX.Mirevex.Windows.Views.Reading
{
    /// <summary>
    /// Provides access to application color schemes.
    /// </summary>
    public static class ColorSchemes
    {
        /// <summary>
        /// Must match a Name in colorSchemes, or GetColorScheme cannot find the default.
        /// </summary>
        public static readonly string DefaultColorSchemeName = "light";

        /// <summary>
        /// Each scheme is name, foreground, background.
        /// </summary>
        private static ColorScheme[] colorSchemes = new[] { 
            new ColorScheme("light", Colors.Black, Colors.White),
            new ColorScheme("dark", Colors.White, Color.FromArgb(255, 50,50,50)),
            new ColorScheme("natural", Colors.Black, Color.FromArgb(255, 186, 178, 169))
        };

        /// <summary>
        /// Gets a color scheme object by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns>A valid color scheme, or null.</returns>
        public static ColorScheme GetColorScheme(string name)
        {
            // Ordinal match that ignores case, so "Dark" finds "dark". An unknown or null name
            // returns null.
            return colorSchemes.FirstOrDefault(s => String.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Defines a color scheme by friendly name, foreground and background colors.
    /// </summary>
    public class ColorScheme
    {
        public ColorScheme(string name, Color foreground, Color background)
        {
            this.Name = name;
            this.Foreground = foreground;
            this.Background = background;
        }

        public string Name { get; private set; }
        public Color Foreground { get; private set; }
        public Color Background { get; private set; }
    }
}
