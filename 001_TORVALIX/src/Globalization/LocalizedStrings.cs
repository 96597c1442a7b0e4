/*
 * Resolves UI strings by key from XAML resource dictionaries packed into the application under
 * Strings/, one for each culture name. Lookup lazily loads the dictionary for UICulture and falls
 * back to the en-US dictionary for keys it lacks. It substitutes the platform's custom name for
 * the CUSTOMNAME token, and as a last resort returns the key itself. Both loaded dictionaries are
 * cached in static fields, so UICulture must be set before the first lookup; changing it
 * afterwards has no effect.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using TORVALIX.Windows.Controls;
using System.Diagnostics;

namespace TORVALIX.Globalization
{
    public static class LocalizedStrings
    {
        /// <summary>
        /// Culture name such as "en-US"; it is read only by the first Lookup, which loads and
        /// caches the dictionary.
        /// </summary>
        public static string UICulture;

        private static string LocalizedStringsPath = "pack://application:,,,/Strings/";

        private static ResourceDictionary uiCultureStringsDictionary = null;
        private static ResourceDictionary enUS_StringsDictionary = null;

        public static Uri StringsResourceDictionaryUri(string uiCulture)
        {
            return new Uri(LocalizedStringsPath + uiCulture + ".xaml");
        }
        /// <summary>
        /// Setting Source loads the XAML immediately, so a culture with no shipped file throws here
        /// rather than on a later read.
        /// </summary>
        public static ResourceDictionary StringsResourceDictionary(string uiCulture)
        {
            return new ResourceDictionary() { Source = StringsResourceDictionaryUri(uiCulture) };
        }

        // Keep track of strings that are missing so that we don't repeatedly balloon the user
        static HashSet<string> missingStrings = new HashSet<string>();

        public static string Lookup(string key)
        {
            return Lookup(key, false);
        }

        /// <summary>
        /// noThrow only suppresses the debugger alert for a missing key; nothing here throws to the
        /// caller, because any exception makes the method return an empty string.
        /// </summary>
        public static string Lookup(string key, bool noThrow)
        {
            try
            {
                if (uiCultureStringsDictionary == null)
                {
                    // An unset or unknown UICulture, or a culture whose strings are not shipped,
                    // makes this throw: the en-US dictionary is used instead.
                    try
                    {
                        uiCultureStringsDictionary = StringsResourceDictionary(UICulture);
                    }
                    catch (Exception)
                    {
                        uiCultureStringsDictionary = StringsResourceDictionary("en-US");
                    }
                }

                string result = null;
                // If the key is present but its value is null, result stays null and the inner
                // catch swallows the failure, so control still reaches the en-US fallback below.
                if (uiCultureStringsDictionary != null && uiCultureStringsDictionary.Contains(key))
                {
                    try
                    {
                        var lukup = uiCultureStringsDictionary[key];
                        if (lukup != null)
                        {
                            result = uiCultureStringsDictionary[key] as string;
                        }
                        else
                        {
                            Console.WriteLine(string.Format("Value for key {0} is missing.", key));
                            result = null;
                        }

                        // check for the presence of CUSTOMNAME and substitute accordingly
                        if (result.Contains("CUSTOMNAME"))
                        {
                            // For example, "Welcome to CUSTOMNAME" becomes the same text with
                            // Platform.Instance.CustomName in place of every occurrence.
                            result = result.Replace("CUSTOMNAME", TORVALIX.Configuration.Platform.Instance.CustomName);
                        }
                    }
                    catch
                    {
                        Console.WriteLine(string.Format("String  for key {0} is missing.", key));
                    }
                }
                if (result == null)
                {
                    // Loaded once, on first need; when the UI culture itself fell back to en-US,
                    // this is a second copy of the same dictionary.
                    if(enUS_StringsDictionary == null)
                    {
                        enUS_StringsDictionary = StringsResourceDictionary("en-US");
                    }
                    if(enUS_StringsDictionary.Contains(key))
                    {
                        result = enUS_StringsDictionary[key] as string;
                        if(result.Contains("CUSTOMNAME"))
                        {
                            result = result.Replace("CUSTOMNAME",TORVALIX.Configuration.Platform.Instance.CustomName);
                        }
                    }
                }

                // Returning the key makes a missing string show up in the UI as its key instead of
                // as blank text.
                if (result == null)
                {
                    // Show missing strings once
                    if (!missingStrings.Contains(key) && Debugger.IsAttached && !noThrow)
                    {
                        missingStrings.Add(key);
                        MessageDialog.Alert("Missing string: key=" + key);
                    }

                    result = key;
                }

                return result ?? String.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        #region Verify localization

        /// <summary>
        /// Runs only under an attached debugger: it loads each language's dictionary from the
        /// sorted list so that a broken or missing XAML file shows an error dialog. One failure
        /// does not stop the check of the remaining languages.
        /// </summary>
        internal static void VerifyLocalizedStrings()
        {
            if (!Debugger.IsAttached)
                return;

            var orderedLanguages = LocalizationHelper.BuildSortedLanguageList();
            
            foreach (var lang in orderedLanguages)
            {
                try
                {
                    ResourceDictionary testDictionary = new ResourceDictionary();
                    testDictionary.Source = StringsResourceDictionaryUri(lang.AvailableUiCulture);
                }
                catch (Exception ex)
                {
                    MessageDialog.Error("Error checking languages", ex);
                }
            }
        }

        #endregion
    }
}
