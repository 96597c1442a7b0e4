/*
 * Scales a base size of 135 by 230 by a double factor into a Size; for example, factor 2 gives 270
 * by 460. ConvertBack is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TORVALIX.Mirevex.Themes.Arcadia.Converters
{
    public class BookSizeConverter : IValueConverter
    {
        private readonly double _baseHeight = 230;
        private readonly double _baseWidth = 135;

        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Double factor = (double)value;

            return new Size(_baseWidth * factor, _baseHeight * factor);
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
