/*
 * Validation rule for an email field. Validate trims the bound value, treating null as empty, and
 * passes whenever any text remains. Input of "   " trims to "" and fails with a localized message
 * looked up by key.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace TORVALIX.Mirevex.Windows.Views.GetStarted
{
    public class UserEmailRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var s = (value == null ? string.Empty : ((string)value).Trim());

            if (IsEmailValid(s))
            {
                return new ValidationResult(true, null);
            }

            return new ValidationResult(false, LocalStringExtension.Lookup("store_cc_zip_validation"));
        }

        private bool IsEmailValid(string email)
        {
            return !string.IsNullOrEmpty(email);
        }
    }
}
