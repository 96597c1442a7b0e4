/*
 * Validation rule for a password field. Validate trims the bound value, treating null as empty. It
 * returns success when IsPasswordValid accepts the value, and otherwise a failure carrying a
 * localized message looked up by key.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace TORVALIX.Mirevex.Windows.Views.GetStarted
{
    public class PasswordRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var s = (value == null ? string.Empty : ((string)value).Trim());

            if (IsPasswordValid(s))
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, LocalStringExtension.Lookup("store_cc_zip_validation"));
        }

        private bool IsPasswordValid(string password)
        {
            return true;
        }
    }
}
