namespace TORVALIX.Globalization
{
    using System;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Finds the country that goes with a currency, from the regions the framework knows.
    /// </summary>
    public class CurrencyToCountryConverter
    {
        /// <summary>
        /// The two-letter country code for an ISO 4217 currency code, or null when the currency
        /// is empty or unknown. A code whose first two letters name a region that uses it gives
        /// that region (USD gives US); otherwise the first region using it is taken (EUR).
        /// </summary>
        public string GetCountryCode(string currency)
        {
            if (string.IsNullOrEmpty(currency))
            {
                return null;
            }

            var regions = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(culture => new RegionInfo(culture.Name))
                .Where(region => string.Equals(region.ISOCurrencySymbol, currency, StringComparison.OrdinalIgnoreCase))
                .Select(region => region.TwoLetterISORegionName.ToUpperInvariant())
                .OrderBy(code => code)
                .ToList();

            string named = regions.FirstOrDefault(code => currency.StartsWith(code, StringComparison.OrdinalIgnoreCase));
            return named ?? regions.FirstOrDefault();
        }
    }
}
