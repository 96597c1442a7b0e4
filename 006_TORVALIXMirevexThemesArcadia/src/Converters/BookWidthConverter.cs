/*
 * Multiplies a double factor by a base width of 110; for example, 1.5 gives 165. ConvertBack
 * throws.
 */
using System;
using System.Windows.Data;

namespace TORVALIX.Mirevex.Themes.Arcadia.Converters
{
    public class BookWidthConverter : IValueConverter
    {
        private readonly double _baseWidth = 110;

        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Double factor = (double)value;

            return factor * _baseWidth;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
