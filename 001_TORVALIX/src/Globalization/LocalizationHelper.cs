using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Xps.Packaging;
using TORVALIX.Configuration;
using TORVALIX.Windows;
using TORVALIX.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using System.Reflection;

namespace TORVALIX.Globalization
{
    /// <summary>
    /// Maps requested UI cultures to the supported language resources, switches the active
    /// language, and stores it for the next start.
    /// </summary>
    public static class LocalizationHelper
    {
        public static Dictionary<String, LanguageMap> languagesWithLocale, languagesOnly;

        /// <summary>
        /// Given a list of showing languages, find the closest match to uiCulture in
        /// the list of loaded languages, and return resourceDictionaryFileName if found. 
        /// </summary>
        /// <param name="uiCulture">uiCulture</param>
        /// <returns>closest ietfLanguageTag if found, otherwise "en-US"</returns>
        public static String GetBestMatchUICulture(String uiCulture)
        {
            if (LanguagesWithLocale.ContainsKey(uiCulture))
                return LanguagesWithLocale[uiCulture].AvailableUiCulture;

            // look for language from any country
            var shortVersion = uiCulture.Substring(0, 2);
            if (LanguagesOnly.ContainsKey(shortVersion))
                return LanguagesOnly[shortVersion].AvailableUiCulture;

            // default
            return "en-US";
        }

        /// <summary>
        /// setCurrentUiCulture()
        /// Sets the application thread CurrentUICulture to uiCulture and loads the
        /// corresponding language resource dictionary from the resource folder.
        /// http://www.codeproject.com/KB/WPF/Language_Support.aspx
        /// http://msdn.microsoft.com/en-us/library/xzs0ckze(v=VS.80).aspx 
        /// </summary>
        /// <param name="uiCulture">uiCulture</param>
        public static void SetCurrentUiCulture(String uiCulture)
        {
            // The stream is opened only to check that the strings dictionary exists. A missing one
            // is reported, but the culture is still switched.
            Uri uri = LocalizedStrings.StringsResourceDictionaryUri(uiCulture);

            try
            {
                var uriResource = Application.GetResourceStream(uri);
                if (uriResource == null)
                {
                    MessageDialog.Alert("Missing localized strings: " + uiCulture);
                }
                else
                {
                    // done, close the stream
                    uriResource.Stream.Close();
                }
            }
            catch (IOException e)
            {
                // A culture whose strings are not shipped is only logged (at start no dialog can
                // show before the first window), and its strings come from en-US.
                Diagnostics.LogHelper.WriteToLog(e);
            }

            // Throws CultureNotFoundException for names that .NET does not know.
            var cultureInfo = new CultureInfo(uiCulture);
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            // We don't need locale specific formatting for dates, but we are using Sterling 
            // placeholders that end up looking like "<<LongDate +0.00>>". The format/parse 
            // functions here use string search/replace functions that are case sensitive and 
            // dependent on the character set, with some locales using -0.00 and others -0,00. 
            // This works for en-US, so we should be able to keep it that way and always use 
            // the default format.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            // Stores the normalized culture name, not the argument as passed.
            SetUICultureForNextApplicationRestart(cultureInfo.Name);

            // The currency is filled in only while it is still empty, so later language switches
            // keep it. The indexer needs uiCulture to be a listed tag, such as a result of
            // GetBestMatchUICulture; any other tag throws KeyNotFoundException here.
            if (String.IsNullOrEmpty(UserSettings.Instance.StoreCurrency))
                UserSettings.Instance.StoreCurrency = LanguagesWithLocale[uiCulture].Currency;
        }

        public static void SetUICultureForNextApplicationRestart(String cultureString)
        {
            UiState.Instance.Culture = cultureString;
        }

        /// <summary>
        /// Return dictionary of {uiCulture, LangCountryMap} for languages available in the library.
        /// Creates it if necessary.
        /// </summary>
        public static Dictionary<String, LanguageMap> LanguagesWithLocale
        {
            get
            {
                if (languagesWithLocale == null)
                    BuildLanguageMaps();
                return languagesWithLocale;
            }
        }

        /// <summary>
        /// Return a dictionary of {twoLetterIsoLanguageName, LangCountryMap} for the languages
        /// available in the library. Creates it if necessary.
        /// </summary>
        public static Dictionary<String, LanguageMap> LanguagesOnly
        {
            get
            {
                if (languagesOnly == null)
                    BuildLanguageMaps();
                return languagesOnly;
            }
        }

        /// <summary>
        /// Keeps one entry per resource file, namely those whose tag equals its AvailableUiCulture.
        /// Entries are sorted by their localized display name, so the order follows the current UI
        /// language.
        /// </summary>
        public static List<LanguageMap> BuildSortedLanguageList()
        {
            var ordered = from entry in LanguagesWithLocale
                          where entry.Value.UICulture == entry.Value.AvailableUiCulture
                          orderby entry.Value.ToString()
                          select entry.Value;
            return ordered.ToList();
        }

        //---------------------------------------------------------------
        // Private helper functions
        //---------------------------------------------------------------
        /// <summary>
        /// Setup the dictionaries mapping ietfLanguageTag, uiCulture, and stringKey
        /// for each loaded language.
        /// </summary>
        static void BuildLanguageMaps()
        {
            // Both maps are rebuilt together, whichever of the two properties triggered the build.
            LocalizationHelper.languagesWithLocale = new Dictionary<string, LanguageMap>();
            LocalizationHelper.languagesOnly = new Dictionary<string, LanguageMap>();

            //ietfLang, StringName, resource file name, default status, Currency
            AddLanguage("zh-CN", "localization_chinese_sim_langauge", "zh-CN", DefaultStatus.IsDefault, "CNY");
            AddLanguage("zh-SG", "localization_chinese_sim_langauge", "zh-CN", DefaultStatus.IsNotAvailableInSettings, "SGD");

            AddLanguage("zh-TW", "localization_chinese_tra_langauge", "zh-TW", DefaultStatus.IsNotDefault, "USD");
            AddLanguage("zh-HK", "localization_chinese_tra_langauge", "zh-TW", DefaultStatus.IsNotAvailableInSettings, "HKD");
            AddLanguage("zh-MO", "localization_chinese_tra_langauge", "zh-TW", DefaultStatus.IsNotAvailableInSettings, "USD");

            AddLanguage("en-US", "localization_english_langauge", "en-US", DefaultStatus.IsDefault, "USD");
            AddLanguage("en-CA", "localization_english_langauge", "en-US", DefaultStatus.IsNotAvailableInSettings, "CAD");
            AddLanguage("en-GB", "localization_english_langauge", "en-US", DefaultStatus.IsNotAvailableInSettings, "GBP");

            AddLanguage("es-MX", "localization_spanish_langauge", "es-MX", DefaultStatus.IsDefault, "MXN");
            AddLanguage("es-ES", "localization_spanish_langauge", "es-MX", DefaultStatus.IsNotAvailableInSettings, "EUR");

            AddLanguage("fr-CA", "localization_french_langauge", "fr-CA", DefaultStatus.IsDefault, "CAD");
            AddLanguage("fr-FR", "localization_french_langauge", "fr-CA", DefaultStatus.IsNotAvailableInSettings, "EUR");
            AddLanguage("fr-CH", "localization_french_langauge", "fr-CA", DefaultStatus.IsNotAvailableInSettings, "CHF");

            AddLanguage("pt-BR", "localization_portuguese_langauge", "pt-BR", DefaultStatus.IsDefault, "BRL");
            AddLanguage("pt-PT", "localization_portuguese_langauge", "pt-BR", DefaultStatus.IsNotAvailableInSettings, "EUR");

            AddLanguage("da-DK", "localization_danish_langauge", "da-DK", DefaultStatus.IsDefault, "DKK");
            AddLanguage("de-DE", "localization_german_langauge", "de-DE", DefaultStatus.IsDefault, "EUR");
            AddLanguage("it-IT", "localization_italian_langauge", "it-IT", DefaultStatus.IsDefault, "EUR");
            AddLanguage("ja-JP", "localization_japanese_langauge", "ja-JP", DefaultStatus.IsDefault, "JPY");
            AddLanguage("ko-KR", "localization_korean_langauge", "ko-KR", DefaultStatus.IsDefault, "KRW");
            AddLanguage("nb-NO", "localization_norwegian_langauge", "nb-NO", DefaultStatus.IsDefault, "NOK");
            AddLanguage("nl-NL", "localization_dutch_langauge", "nl-NL", DefaultStatus.IsDefault, "EUR");
            AddLanguage("ru-RU", "localization_russian_langauge", "ru-RU", DefaultStatus.IsDefault, "RUB");
            AddLanguage("sv-SE", "localization_swedish_langauge", "sv-SE", DefaultStatus.IsDefault, "SEK");

            // make sure languagesOnly has a default language specified for each of the supported languages
            if (Debugger.IsAttached)
                VerifyDefaultLanguagesExist();
        }

        static void AddLanguage(string ietfLanguageTag, string stringName, String resourceFileName, DefaultStatus defaultStatus, string currency)
        {
            LanguageMap lang = new LanguageMap(ietfLanguageTag, stringName, resourceFileName, defaultStatus, currency);
            languagesWithLocale.Add(lang.UICulture, lang);

            // add just the two letter abbreviation for languageOnly entires
            string twoLetterIsoLanguageName = ietfLanguageTag.Substring(0, 2);
            // Only default entries answer lookups by language alone. For example, "fr" resolves to
            // fr-CA, never to fr-FR.
            if (defaultStatus == DefaultStatus.IsDefault)
                languagesOnly.Add(twoLetterIsoLanguageName, lang);
        }

        static void VerifyDefaultLanguagesExist()
        {
            foreach (var entry in languagesWithLocale)
            {
                string shortVersion = entry.Value.UICulture.Substring(0, 2);
                if (!languagesOnly.ContainsKey(shortVersion))
                    MessageDialog.Alert("No default specified for language: " + shortVersion);
            }
        }

        public static String GetLocalizedStringResource(string resourceKey)
        {
            return LocalizedStrings.Lookup(resourceKey);
        }

        public static String Lookup(string resourceKey)
        {
            return LocalizedStrings.Lookup(resourceKey);
        }
    }

    public class LanguageMap
    {
        public string UICulture;          // ietfLanguageTag, for example, "en-US"
        public string AvailableUiCulture;
        public string StringKey;
        public DefaultStatus DefaultStatus;
        public string Currency;

        public override string ToString()
        {
            string lang = LocalizedStrings.Lookup(StringKey);
            // Under a debugger the tag is appended, e.g. "(pt-BR)", unless the UI is en-US.
            if (UserSettings.Instance.UICulture != "en-US" && Debugger.IsAttached)
                lang += " (" + UICulture + ")";
            return lang;
        }

        /// <summary>
        /// The third parameter receives the resource file name passed to AddLanguage as
        /// AvailableUiCulture.
        /// </summary>
        public LanguageMap(string uiCulture, string stringKey, string availableUiCulture, DefaultStatus defaultStatus, string currency)
        {
            UICulture = uiCulture;
            StringKey = stringKey;
            AvailableUiCulture = availableUiCulture;
            this.DefaultStatus = defaultStatus;
            this.Currency = currency;
        }
    }
}
