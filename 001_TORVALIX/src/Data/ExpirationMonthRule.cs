namespace TORVALIX.Data
{
    using System.Linq;
    using System.Windows.Controls;
    using System.Globalization;

    /// <summary>
    /// Expiration Month Validation Rule
    /// </summary>
    public class ExpirationMonthRule : ValidationRule
    {
        /// <summary>
        /// Validation method
        /// </summary>
        /// <param name="value">source object</param>
        /// <param name="cultureInfo">display culture</param>
        /// <returns>true: valid, false: invalid</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // value must be a boxed int, because null or another type throws on unboxing. Only 1
            // to 12 pass.
            int month = (int)value;
            if (month < 1 || month > 12)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_exp_month_validation"));
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}
