using System;

namespace TORVALIX.Data.Documents
{
    /// <summary>
    /// Represents a named, versioned feature.
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// Construct a feature that is not required.
        /// </summary>
        public Feature(string name, string versionString)
            : this(name, versionString, false)
        {
        }

        /// <summary>
        /// Construct a feature with the given name and version.
        /// </summary>
        public Feature(string name, string versionString, bool isRequired)
        {
            this.Name = name;
            this.VersionString = versionString;
            // Version is derived once here, and VersionString has no public setter, so the two
            // stay in step.
            this.Version = ConvertVersionToDouble(versionString);
            this.IsRequired = isRequired;
        }

        /// <summary>
        /// The name of the feature
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The version of the feature
        /// </summary>
        public string VersionString { get; protected set; }

        /// <summary>
        /// The version of the feature
        /// </summary>
        public double Version { get; protected set; }

        /// <summary>
        /// Once a feature has been marked required it can not be changed
        /// </summary>
        public bool IsRequired { get; protected set; }

        /// <summary>
        /// Weights for up to four dot-separated parts, so "2.1.3" becomes 2e10 + 1e7 + 3e4 =
        /// 20010030000. A fifth part throws IndexOutOfRangeException, a non-numeric part makes
        /// int.Parse throw, and a part of 1000 or more spills into the next weight.
        /// </summary>
        private static double[] digitsScale = { 1e10, 1e7, 1e4, 1 };
        public static double ConvertVersionToDouble(string versionString)
        {
            string[] digits = versionString.Split('.');
            double retDouble = 0;

            for (int i = 0; i < digits.Length; i++)
            {
                int value = int.Parse(digits[i]);
                retDouble += digitsScale[i] * value;
            }
            return retDouble;
        }
    }

    public static class FeatureExtensions
    {
        public static bool IsSupported(this Feature feature)
        {
            if (feature == null)
                return false;

            // Any non-null feature counts as supported.
            return true;
        }

        public static bool IsSupportedVersion(this Feature feature, double version)
        {
            if (feature == null)
                return false;

            // Passes when the requested version is at or below this feature's version, on the
            // ConvertVersionToDouble scale.
            return version <= feature.Version;
        }
    }
}
