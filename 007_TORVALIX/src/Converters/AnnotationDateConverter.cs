/*
 * Turns a DateTime into the label shown for an annotation. Today and yesterday become localized
 * words. Any other date becomes the short date string with slashes swapped for dots. ConvertBack
 * is refused.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace TORVALIX.Converters
{
    public class AnnotationDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var dateTime = (DateTime) value;

            if (dateTime.Date == DateTime.Today)
                return "sidebar_today".Lookup();
            if (dateTime.Date == DateTime.Today.AddDays(-1))
                return "sidebar_yesterday".Lookup();

            // Only slashes are replaced, so a culture whose short date uses another separator
            // keeps it.
            return dateTime.ToString("d").Replace('/', '.');
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
