/*
 * A binding converter that turns a double scale factor into a cover height by multiplying a base
 * of 155; for example, 1.2 gives 186. ConvertBack is not supported.
 */
using System;
using System.Windows.Data;

namespace TORVALIX.Mirevex.Themes.Arcadia.Converters
{
    public class BookCoverHeightConverter : IValueConverter
    {
        private readonly double _baseHeight = 155;

        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double; a boxed int or null fails at this cast.
            Double heightFactor = (double)value;

            return _baseHeight * heightFactor;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
