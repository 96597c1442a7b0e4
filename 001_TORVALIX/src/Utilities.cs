namespace TORVALIX
{
    using System.IO;
    using TORVALIX.Configuration;
    using TORVALIX.Security.Cryptography;

    /// <summary>
    /// File and stream helpers shared by the configuration, licence and packaging code.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Whether the running edition carries the Mirevex name.
        /// </summary>
        public static bool IsMirevex
        {
            get { return Platform.Instance != null && Platform.Instance.CustomName == "Mirevex"; }
        }

        /// <summary>
        /// Copies what is left of <paramref name="source"/> into <paramref name="destination"/>.
        /// </summary>
        public static void CopyStream(Stream source, Stream destination)
        {
            source.CopyTo(destination);
        }

        /// <summary>
        /// Reads a whole text file.
        /// </summary>
        public static string StringFromFile(string path)
        {
            return Encryption.StringFromFile(path);
        }

        /// <summary>
        /// Writes a text file, replacing any earlier content.
        /// </summary>
        public static void StringToFile(string path, string data)
        {
            Encryption.StringToFile(path, data);
        }
    }
}
