/*
 * Maps a zero-based page index, given as an int or a double, to the label shown for that page. The
 * current document structure supplies the label when it can act as a page labeler; otherwise the
 * index plus one is shown. Values of any other type pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TORVALIX.Data.Documents.Structure;
using Microsoft.Practices.ServiceLocation;

namespace TORVALIX.Converters
{
    public class PageFolioConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int? intValue = null;
            if (value is int)
            {
                intValue = (int)value;
            }
            else if (value is double)
            {
                // Doubles are rounded to the nearest page, so 2.6 gives 3. Math.Round rounds
                // halves to even, so 2.5 gives 2.
                intValue = (int)Math.Round((double)value);
            }

            if (intValue.HasValue)
            {
                var documentStructureProvider = ServiceLocator.Current.GetInstance<DocumentStructureProvider>();
                var pageLabeler = documentStructureProvider.DocumentStructure as IPageLabeler;
                if (pageLabeler != null)
                {
                    var returnValue = pageLabeler.GetPageLabel(intValue.Value);
                    return returnValue;
                }
                else
                {
                    // Without a labeler, index 0 is shown as "1" and index 9 as "10".
                    return (intValue.Value + 1).ToString();
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
