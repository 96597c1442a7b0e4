/*
 * Converts and formats prices between currencies. LoadExchangeRates fills a shared table of
 * euro-based rates from a daily XML feed. RetrieveExchangeRate divides two of those rates, or asks
 * the URL built by GetCurrencyUrl for a single rate when the table is empty. Exchange caches the
 * rate of the last currency pair under a reader-writer lock and multiplies by it. PriceToString
 * chains up to two such conversions into the user's store currency. A lazily built CurrencyMap
 * list supplies the number formats that render the final text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml.Linq;
using TORVALIX.Configuration;
using TORVALIX.Security;
using TORVALIX.Windows.Controls;
using System.Globalization;
using System.Threading;

namespace TORVALIX.Globalization
{
    public class CurrencyHelper
    {
        /// <summary>
        /// Units of each currency per one euro, keyed by the code the feed gives. It is cleared and
        /// refilled in place, so references returned by GetAllRates see every reload.
        /// </summary>
        private static Dictionary<string, double> _Currencies = new Dictionary<string, double>();
        public static string _Url = "http://www.ecb.int/stats/eurofxref/eurofxref-daily.xml";
        public static List<CurrencyMap> SupportedCurrencies;
        public static string CurrentStoreCurrencyCode { get; set; }
        /// <summary>
        /// FromCurrency, ToCurrency and CurrentExchangeRate cache the last pair handled by
        /// Exchange; they are read and written only under _ExchangeLock.
        /// </summary>
        private static string FromCurrency = "";
        private static string ToCurrency = "";

        private static decimal CurrentExchangeRate = 0;
        private static readonly ReaderWriterLock _ExchangeLock = new ReaderWriterLock();
        /// <summary>
        /// MinValue means no load has been attempted yet. Both success and failure set it, which
        /// stops LoadExchangeRates from trying again unless forced.
        /// </summary>
        private static DateTime _LastUpdated = DateTime.MinValue;
        public static DateTime LastUpdated
        {
            get
            {
                return _LastUpdated;
            }
        }

        /// <summary>
        /// Request errors from GetResponse propagate, while an unreadable or non-numeric reply
        /// yields 1. The cached path divides euro-based rates: with USD 1.10 and GBP 0.85, GBP to
        /// USD gives 1.10 / 0.85 ≈ 1.294. A code missing from the table throws
        /// KeyNotFoundException.
        /// </summary>
        public static decimal RetrieveExchangeRate(string fromCurrency, string toCurrency)
        {
            if (_Currencies == null || _Currencies.Count == 0)
            {
                Uri requestUri = new Uri(Platform.Instance.MirevexServicesUrls.EnvironmentUrls.GetCurrencyUrl(fromCurrency, toCurrency, 1));

                HttpWebRequest request = HttpWebRequest.Create(requestUri) as HttpWebRequest;
                request.Method = "GET";
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            XDocument doc = null;
                            try
                            {
                                doc = XDocument.Load(reader);
                                decimal exchangeRate = 0;
                                // The whole text of the root element is parsed with invariant
                                // number rules, so "1.25" reads as 1.25 whatever the UI culture
                                // is.
                                if (decimal.TryParse(doc.Root.Value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out exchangeRate))
                                {
                                    return exchangeRate;
                                }
                                else
                                {
                                    return 1;
                                }
                            }
                            catch
                            {
                                return 1;
                            }
                        }
                    }
                }
            }
            else
            {
                return (decimal)_Currencies[toCurrency] / ((decimal)_Currencies[fromCurrency]);
            }
        }

        public static string ExchangeToFullString(string fromCurrency, string toCurrency, double value)
        {
            double amount = Exchange(fromCurrency, toCurrency, value);
            
            if (SupportedCurrencies == null)
            {
                BuildSortedCurrencyList();
            }

            CurrencyMap cm = SupportedCurrencies.FirstOrDefault(c => c.Code == toCurrency);
            if (cm != null)
            {
                return cm.PriceToString(amount) + " " + toCurrency;
            }
            return amount.ToString() + " " + toCurrency;
        }

        /// <summary>
        /// Example: converting 10 at a cached rate of 1.25 gives 12.5. The reader lock waits up to
        /// one second and the upgrade up to 20 seconds; a timeout makes ReaderWriterLock throw an
        /// ApplicationException.
        /// </summary>
        public static double Exchange(string fromCurrency, string toCurrency, double value)
        {
            ReaderWriterLock rwl = _ExchangeLock;

            rwl.AcquireReaderLock(1000);
            decimal rate;
            try
            {
                // A rate of zero also counts as not cached, so a pair whose retrieved rate is 0 is
                // fetched again on every call.
                if (CurrentExchangeRate == 0 || !FromCurrency.Equals(fromCurrency) || !ToCurrency.Equals(toCurrency))
                {
                    // Upgrading briefly gives up the reader lock, so another thread may have
                    // replaced the cache in between; the rate is fetched again regardless.
                    LockCookie cookie = rwl.UpgradeToWriterLock(20000);
                    CurrentExchangeRate = RetrieveExchangeRate(fromCurrency, toCurrency);
                    FromCurrency = fromCurrency;
                    ToCurrency = toCurrency;
                    rwl.DowngradeFromWriterLock(ref cookie);
                }
                // Copied while the lock is still held, so the multiplication below can't see a
                // rate another thread is replacing.
                rate = CurrentExchangeRate;
            }
            finally
            {
                // ReleaseLock frees whatever this thread holds, which after the downgrade is the
                // reader lock.
                rwl.ReleaseLock();
            }

            return value * (double)rate;
        }

        public static string PriceToString(Double amount)
        {
            return PriceToString(null, amount);
        }

        /// <summary>
        /// Example: with store code EUR, billing USD and StoreCurrency "gbp", the amount goes EUR
        /// to USD, then USD to GBP, and is formatted with the GBP map. Without a BT login the raw
        /// number is returned, unconverted and unformatted.
        /// </summary>
        public static string PriceToString(string overrideCurrency, Double amount)
        {
			if (!LoginHelper.Instance.IsBTLoggedIn)
			{
				return amount.ToString();
			}

            string targetCurrency = UserSettings.Instance.StoreCurrency.ToUpper();

            string Currency = !string.IsNullOrEmpty(overrideCurrency) ? overrideCurrency : CurrentStoreCurrencyCode;
            
            // This step converts from CurrentStoreCurrencyCode even when overrideCurrency was
            // given, and then replaces Currency with the billing code.
            if (!String.IsNullOrEmpty(UserSettings.Instance.BillingCurrency) && UserSettings.Instance.BillingCurrency.ToUpper() != CurrentStoreCurrencyCode.ToUpper())
            {
                amount = Exchange(CurrentStoreCurrencyCode, UserSettings.Instance.BillingCurrency, amount);
                Currency = UserSettings.Instance.BillingCurrency.ToUpper();
            }

            // Case-sensitive comparison against the upper-cased target, so an override written in
            // lower case is converted even when it names the target currency.
            if (Currency != targetCurrency)
            {
                amount = Exchange(
                    Currency,
                    targetCurrency, amount);
            }

            if (SupportedCurrencies == null)
            {
                BuildSortedCurrencyList();
            }

            CurrencyMap cm = SupportedCurrencies.FirstOrDefault( c => c.Code == targetCurrency );
            if ( cm != null )
            {
                return cm.PriceToString(amount);
            }
            return amount.ToString();
        }

        /// <summary>
        /// Returns -1 when no table exists or the code is not a key, and the lookup is
        /// case-sensitive.
        /// </summary>
        public static double GetRate(string currency)
        {
            if (_Currencies == null)
            {
                return -1;
            }
            if (_Currencies.ContainsKey(currency))
            {
                return _Currencies[currency.ToUpperInvariant()];
            }
            return -1;
        }

        /// <summary>
        /// Base rate divided by currency rate, that is, units of baseCurrency per one unit of
        /// currency. With USD 1.10 and GBP 0.85, ("USD", "GBP") gives about 0.773. A missing code
        /// throws KeyNotFoundException.
        /// </summary>
        public static double GetRate(string currency, string baseCurrency)
        {
            double c = _Currencies[currency.ToUpperInvariant()];
            double d = _Currencies[baseCurrency.ToUpperInvariant()];
            return (double)(d / c);
        }
        
        public static Dictionary<string, double> GetAllRates()
        {
            return _Currencies;
        }

        public static void Update(bool forceReload = false)
        {
            LoadExchangeRates(forceReload);
        }

        private static void LoadExchangeRates(bool forceReload)
        {
            if (!forceReload && LastUpdated != DateTime.MinValue)
                return;

            try
            {
                // Cleared before the request, so the table stays empty or partial whenever a later
                // step fails.
                _Currencies.Clear();

                XNamespace sdmx = "http://www.gesmes.org/xml/2002-08-01";
                XNamespace gesmes = "http://www.ecb.int/vocabulary/2002-08-01/eurofxref";

                XDocument doc = MakeApiRequest();
                var sender = doc.Element(sdmx + "Envelope").Element(sdmx + "Sender").Value;

                // Reads each child Cube under the dated Cube elements, taking its currency and
                // rate attributes.
                var allCurrency = from currency in doc.Element(sdmx + "Envelope").Element(gesmes + "Cube")
                                                                    .Elements(gesmes + "Cube").Descendants()
                                  select new { Country = (string)currency.Attribute("currency"),
                                               Rate = (string)currency.Attribute("rate")
                                  };

                // EUR is the base that every other rate is stated against.
                _Currencies.Add("EUR", 1.0);

                foreach( var currency in allCurrency )
                {
                    // If the feed repeats a currency, Add throws ArgumentException, and control
                    // moves to the catch block below.
                    _Currencies.Add(currency.Country, ParseCurrency(currency.Country, currency.Rate));
                }
                {
                    // These lookups require USD, MXN and CAD to be present. If any is missing,
                    // KeyNotFoundException skips setting ActualCurrency and the success timestamp.
                    double USDRate = _Currencies["USD"];
                    USDRate.ToString();

                    {
                        double MXNRate = _Currencies["MXN"];
                        MXNRate.ToString();

                        double CADRate = _Currencies["CAD"];
                        CADRate.ToString(); 
                        if (UserSettings.Instance != null)
                        {
                            UserSettings.Instance.ActualCurrency = UserSettings.Instance.StoreCurrency;
                        }
                        _LastUpdated = DateTime.Now;
                    }
                }
            }
            catch (System.Exception e)
            {
                // The alert and the USD fallback happen only when a WPF Application exists. The
                // timestamp is set either way.
                if (Application.Current != null)
                {
                    if (!Platform.Instance.MirevexServicesUrls.UseMirevexServicesProxy)
                    {
                        MessageDialog.Alert(LocalStringExtension.Lookup("general_settings_currency_failure"));
                    }
                    UserSettings.Instance.ActualCurrency = "USD";
                }
                _LastUpdated = DateTime.Now;
            }
        }

        /// <summary>
        /// Parses with invariant rules after trimming. A malformed or null amount shows an alert
        /// and gives 0.0, which Exchange later treats as an uncached rate.
        /// </summary>
        public static double ParseCurrency(string country, string amount)
        {
            try
            {
                return double.Parse(amount.Trim(), System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            }
            catch
            {
                MessageDialog.Alert("Failed parsing currency: " + amount + " (" + country + ")");
                return 0.0;
            }
        }

        /// <summary>
        /// GetResponse itself throws for failed requests. A non-OK status or an unparsable body
        /// shows a message box and returns null, which makes LoadExchangeRates fail with a
        /// NullReferenceException.
        /// </summary>
        private static XDocument MakeApiRequest()
        {
            HttpWebRequest request = HttpWebRequest.Create(_Url) as HttpWebRequest;
            request.Method = "GET";
            using (var response = request.GetResponse() as System.Net.HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    System.Windows.Forms.MessageBox.Show(
                        "Unexpected error from the currency conversion server");
                    return null;
                }

                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        XDocument doc = null;
                        try
                        {
                            doc = XDocument.Load(reader);
                        }
                        catch
                        {
                            System.Windows.Forms.MessageBox.Show(
                                "Unexpected error from the currency conversion server");
                        }

                        return doc;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces SupportedCurrencies with 34 entries, sorted by their localized names using the
        /// current culture's string comparison. Callers rebuild it only when it is null, so a
        /// change of UI culture shows up only after an explicit rebuild.
        /// </summary>
        public static List<CurrencyMap> BuildSortedCurrencyList()
        {
            SupportedCurrencies = new List<CurrencyMap>(32);
            AddCurrency("AUD", "en-AU");
            AddCurrency("BGN", "bg-BG");
            AddCurrency("BRL", "pt-BR");
            AddCurrency("CAD", "en-CA");
            AddCurrency("CHF", "fr-CH");
            AddCurrency("CNY", "zh-CN");
            AddCurrency("CZK", "cs-CZ");
            AddCurrency("DKK", "da-DK");
            AddCurrency("EUR", "fr-BE"); // first do this culture for Euro because it appears more
            AddCurrency("GBP", "en-GB");
            AddCurrency("HKD", "zh-HK");
            AddCurrency("HRK", "hr-HR");
            AddCurrency("HUF", "hu-HU");
            AddCurrency("IDR", "id-ID");
            AddCurrency("ILS", "he-IL");
            AddCurrency("INR", "hi-IN");
            AddCurrency("JPY", "ja-JP");
            AddCurrency("KRW", "ko-KR");
            AddCurrency("LTL", "lt-LT");
            AddCurrency("LVL", "lv-LV");
            AddCurrency("MXN", "es-MX");
            AddCurrency("MYR", "ms-MY");
            AddCurrency("NOK", "nb-NO");
            AddCurrency("NZD", "en-NZ");
            AddCurrency("PHP", "en-PH");
            AddCurrency("PLN", "pl-PL");
            AddCurrency("RON", "ro-RO");
            AddCurrency("RUB", "ru-RU");
            AddCurrency("SEK", "sv-SE");
            AddCurrency("SGD", "zh-SG");
            AddCurrency("THB", "th-TH");
            AddCurrency("TRY", "tr-TR");
            AddCurrency("USD", "en-US");
            AddCurrency("ZAR", "af-ZA");

            SupportedCurrencies.Sort(delegate(CurrencyMap c1, CurrencyMap c2) { return c1.Name.CompareTo(c2.Name); });
            return SupportedCurrencies;
        }

        private static void AddCurrency(string code, string cultureAbbreviation)
        {
            // GetCultureInfo returns read-only cached cultures, so the UI format is cloned before
            // editing. Changing it directly would throw InvalidOperationException.
            NumberFormatInfo inCulture = CultureInfo.GetCultureInfo(cultureAbbreviation).NumberFormat;
            NumberFormatInfo numberFormat = CultureInfo.GetCultureInfo(UserSettings.Instance.UICulture).NumberFormat;
            NumberFormatInfo nfi = (NumberFormatInfo)numberFormat.Clone();
            // Only the decimal digits, symbol and sign placement come from the currency's home
            // culture; group and decimal separators stay those of the UI culture. For example, JPY
            // takes the digit count of ja-JP.
            nfi.CurrencyDecimalDigits = inCulture.CurrencyDecimalDigits;
            nfi.CurrencyNegativePattern = inCulture.CurrencyNegativePattern;
            nfi.CurrencyPositivePattern = inCulture.CurrencyPositivePattern;
            nfi.CurrencySymbol = inCulture.CurrencySymbol;
            CurrencyMap cm = new CurrencyMap { Code = code, Name = LocalizedStrings.Lookup("Currency_" + code), NumberFormat = nfi };
            SupportedCurrencies.Add(cm);
        }
    }

    public class CurrencyMap
    {
        public string Name;
        public string Code;
        public NumberFormatInfo NumberFormat;
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The "C" format applies the digit count, symbol and patterns that AddCurrency set for
        /// this currency.
        /// </summary>
        public string PriceToString(Double amount)
        {
            return amount.ToString("C",
                                     NumberFormat);
        }
    }
}
