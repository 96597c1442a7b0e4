using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TORVALIX.Converters
{
    /// <summary>
    /// Builds a fresh TextBlock style from a table-of-contents level. The left margin grows by 20
    /// units per level, and level 0 is bold.
    /// </summary>
    public class TocEntryIndentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // calculate the appropriate margin for the indented setting
            Style style = new Style(typeof(TextBlock));
            Thickness margin = new Thickness(2, 0, 0, 0);
            if (value != null && value is int)
            {
                int levelIndex = (int)value;
                // Level 2 gives a left margin of 2 + 2 * 20 = 42. A negative level would give a
                // margin below 2.
                margin = new Thickness(2 + levelIndex * 20, 0, 0, 0);
                if (levelIndex == 0) // display the top item in a bold font
                {
                    style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                }
            }
            // The margin setter is added in every case, so null or non-int input still gets a
            // plain style with a left margin of 2 and no bold.
            style.Setters.Add(new Setter(TextBlock.MarginProperty, margin));
            return style;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
