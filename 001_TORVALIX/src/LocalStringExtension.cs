/*
 * Supplies localized text to XAML: ProvideValue looks up the resource key, puts the access text in
 * front and, when Uppercase is set, upper-cases the whole result.
 */
using System;
using System.Linq;
using System.Windows.Markup;

namespace TORVALIX
{
    [MarkupExtensionReturnType(typeof(string))]
    public class LocalStringExtension : MarkupExtension
    {
        private bool _uppercase;

        public LocalStringExtension()
        {
        }

        public LocalStringExtension(string resourceKey)
        {
            key = resourceKey;
        }

        public LocalStringExtension(string resourceKey, string access)
        {
            key = resourceKey;
            accesstext = access;
        }

        string key = string.Empty;
        string accesstext = string.Empty;

        public string ResourceKey
        {
            get 
            {
                return key;
            }
            set
            {
                key = value;      
            }
        }

        public bool Uppercase
        {
            get { return _uppercase; }
            set { _uppercase = value; }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Example: access text "_" with a looked-up "Open" gives "_Open", or "_OPEN" with
            // Uppercase.
            var accessString = accesstext + Globalization.LocalizedStrings.Lookup(key);

            if (Uppercase)
            {
                return accessString.ToUpper();
            }

            return accessString;
        }

        /// <summary>
        /// Gives code the same lookup without the access prefix or upper-casing.
        /// </summary>
        public static string Lookup(string key)
        {
            return Globalization.LocalizedStrings.Lookup(key);
        }

    }
}
