/*
 * A multi-binding converter that returns Visible when at least one bound value is true, and
 * Collapsed when all are false or when there are none.
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using System.Windows.Data;

namespace TORVALIX.Mirevex.Themes.Arcadia.Converters
{
    public class BooleanORToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Each value is cast to bool, so a non-boolean value throws. The fold starts at false,
            // so an empty array gives Collapsed.
            var result = values.Aggregate(false, (current, v) => current | (bool)v);
            
            
            return result ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Impossible to convert a visibility value back to an array of indeterminate booleans.");
        }
    }
}
