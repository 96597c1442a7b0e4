namespace TORVALIX.Globalization
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Windows;
    using System.Windows.Data;

    public class ConcatenatingConverter : IMultiValueConverter
    {
        /// <summary>
        /// Override Convert method to concatenate strings by using a space between each.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The strings concatenated with spaces</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Each value is followed by a space, so the result ends with a space: {"Page", "3"}
            // gives "Page 3 ".
            StringBuilder stringBuilder = new StringBuilder();

            foreach (object obj in values)
            {
                // Null values and unresolved bindings (UnsetValue) are skipped without leaving a
                // gap.
                if (obj != null && obj != DependencyProperty.UnsetValue)
                {
                    stringBuilder.Append(obj.ToString());
                    stringBuilder.Append(' ');
                }
            }

            return stringBuilder.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; the joined text cannot be split back into its parts.
            throw new NotSupportedException();
        }
    }
}
