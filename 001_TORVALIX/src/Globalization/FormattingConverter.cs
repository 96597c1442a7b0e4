namespace TORVALIX.Globalization
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using TORVALIX.Reflection;

    public class FormattingConverter : IMultiValueConverter
    {
        
        /// <summary>
        /// Override Convert method to format the first value with the remaining values as parameters.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The formatted string</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] is format string, values[1..] is array of params
            try
            {
                // values[0] is the format and the rest are its arguments: "{0} of {1}", 3, 10
                // gives "3 of 10".
                if ((values.Length > 0) && (values[0] != null))
                    return string.Format(values[0].ToString(), values.Skip(1).ToArray());
            }
            catch
            {
            }

            // A null format, a bad format or too few arguments ends here. DoNothing leaves the
            // target's current value in place.
            return Binding.DoNothing;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
