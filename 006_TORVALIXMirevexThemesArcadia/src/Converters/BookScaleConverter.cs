/*
 * Multiplies a double binding value by a number given as the converter parameter; for example,
 * value 0.5 with parameter "300" gives 150.
 */
using System;
using System.Windows.Data;

namespace TORVALIX.Mirevex.Themes.Arcadia.Converters
{
    public class BookScaleConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            double factor = (double)value;
            double output;

            // The parameter is parsed with the current thread culture, not the culture argument.
            // If parsing fails, TryParse leaves output at 0, so the result is 0.
            double.TryParse(parameter.ToString(), out output);

            return factor * output;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
