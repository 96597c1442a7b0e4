/*
 * Decides whether a table-of-contents entry shows its expander. It is Visible only when the entry
 * has at least one child item. Null, another type, a null child list or an empty one all give
 * Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TORVALIX.Data.Documents;

namespace TORVALIX.Converters
{
    public class TocEntryExpanderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // if there are children, we want to display the toggle button.
            if (value != null && value is TocEntry)
            {
                TocEntry types = (TocEntry)value;
                if ((types.Items != null) && types.Items.Count > 0)
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
