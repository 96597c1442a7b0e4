namespace TORVALIX.Data
{
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using System.Globalization;

    /// <summary>
    /// Expiration Year Validation Rule
    /// </summary>
    public class ExpirationYearRule : ValidationRule
    {
        /// <summary>
        /// Validation method
        /// </summary>
        /// <param name="value">source object</param>
        /// <param name="cultureInfo">display culture</param>
        /// <returns>true: valid, false: invalid</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Only the year is compared, using local time. The current year passes, and value must
            // be a boxed int.
            int year = (int)value;
            if (year < DateTime.Now.Year)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_exp_year_validation"));
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}
