namespace TORVALIX.Data
{
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using System.Globalization;

    /// <summary>
    /// Bill Name Validation Rule
    /// </summary>
    public class BillNameRule : ValidationRule
    {
        /// <summary>
        /// Watermark as the prompt text
        /// </summary>
        public string Watermark
        {
            get;
            set;
        }

        /// <summary>
        /// Validation method
        /// </summary>
        /// <param name="value">source object</param>
        /// <param name="cultureInfo">display culture</param>
        /// <returns>true: valid, false: invalid</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // value must be a string or null, because any other type fails the cast. Trimming
            // makes a value of only spaces count as empty.
            string name = value == null ? string.Empty : ((string)value).Trim();

            // The watermark prompt text is treated as no input. It is compared after trimming and
            // is case-sensitive.
            if (name.Length == 0 || name == Watermark)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_name_validation"));
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Bill Address Validation Rule
    /// </summary>
    public class BillAddressRule : ValidationRule
    {
        /// <summary>
        /// Watermark as the prompt text
        /// </summary>
        public string Watermark
        {
            get;
            set;
        }

        /// <summary>
        /// Validation method
        /// </summary>
        /// <param name="value">source object</param>
        /// <param name="cultureInfo">display culture</param>
        /// <returns>true: valid, false: invalid</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Same rules as BillNameRule: the value must be a string or null, and blank or
            // watermark text fails.
            string address = value == null ? string.Empty : ((string)value).Trim();

            if (address.Length == 0 || address == Watermark)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_address_validation"));
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Bill City Validation Rule
    /// </summary>
    public class BillCityRule : ValidationRule
    {
        /// <summary>
        /// Watermark as the prompt text
        /// </summary>
        public string Watermark
        {
            get;
            set;
        }

        /// <summary>
        /// Validation method
        /// </summary>
        /// <param name="value">source object</param>
        /// <param name="cultureInfo">display culture</param>
        /// <returns>true: valid, false: invalid</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Same rules as BillNameRule: the value must be a string or null, and blank or
            // watermark text fails.
            string city = value == null ? string.Empty : ((string)value).Trim();

            if (city.Length == 0 || city == Watermark)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_city_validation"));
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Bill State Validation Rule
    /// </summary>
    public class BillStateRule : ValidationRule
    {
        /// <summary>
        /// Validation method
        /// </summary>
        /// <param name="value">source object</param>
        /// <param name="cultureInfo">display culture</param>
        /// <returns>true: valid, false: invalid</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Any value that is not a CountryState, including null, fails.
            CountryState state = value as CountryState;
            if (state == null)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_state_validation"));
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Bill Country Validation Rule
    /// </summary>
    public class BillCountryRule : ValidationRule
    {
        /// <summary>
        /// Validation method
        /// </summary>
        /// <param name="value">source object</param>
        /// <param name="cultureInfo">display culture</param>
        /// <returns>true: valid, false: invalid</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Any value that is not a Country, including null, fails.
            Country country = value as Country;

            if(country == null)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_country_validation"));
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Bill Telephone Validation Rule
    /// </summary>
    public class BillTelephoneRule : ValidationRule
    {
        /// <summary>
        /// Watermark as the prompt text
        /// </summary>
        public string Watermark
        {
            get;
            set;
        }

        /// <summary>
        /// Validation method
        /// </summary>
        /// <param name="value">source object</param>
        /// <param name="cultureInfo">display culture</param>
        /// <returns>true: valid, false: invalid</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string telephone = value == null ? string.Empty : ((string)value).Trim();

            // Any non-blank text other than the watermark passes, whatever characters it holds.
            if (telephone.Length == 0 || telephone == Watermark)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_phone_validation"));
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Bill Postalcode Validation Rule
    /// </summary>
    public class BillZipRule : ValidationRule
    {
        /// <summary>
        /// Validation method
        /// </summary>
        /// <param name="value">source object</param>
        /// <param name="cultureInfo">display culture</param>
        /// <returns>true: valid, false: invalid</returns>
        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string zip = value == null ? string.Empty : ((string)value).Trim();
            // This rule has no watermark check, so any non-blank text passes.
            if (zip.Length == 0)
            {
                return new System.Windows.Controls.ValidationResult(false, LocalStringExtension.Lookup("store_cc_zip_validation"));
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}
