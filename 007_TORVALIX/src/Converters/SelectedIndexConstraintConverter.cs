/*
 * Returns the position of the first constraint whose selected member is not null, for binding as a
 * selected index. Null input, input of another type, an empty sequence, or one with nothing
 * selected all give 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using TORVALIX.Store.Services.DTO;

namespace TORVALIX.Converters
{
    public class SelectedIndexConstraintConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is IEnumerable<Constraint>)
            {
                int i = 0;
                var constraints = value as IEnumerable<Constraint>;
                foreach (var constraint in constraints)
                {
                    if (constraint.selected != null)
                    {
                        // For three constraints where only the second and third are selected, the
                        // loop stops at the second and returns 1.
                        return i;
                    }
                    i++;
                }
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
