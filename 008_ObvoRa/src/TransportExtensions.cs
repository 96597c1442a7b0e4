using System;
using System.Text;

namespace ObvoRa
{
    /// <summary>
    /// Conversions used on the wire: UTF-8 text and base64url (no padding) for JWS parts and keys.
    /// </summary>
    public static class TransportExtensions
    {
        /// <summary>
        /// Encodes bytes as base64url without padding.
        /// </summary>
        public static string EncodeBase64(this byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// Decodes base64url or standard base64, with or without padding.
        /// </summary>
        public static byte[] DecodeBase64(this string data)
        {
            string text = data.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }

        /// <summary>
        /// Returns the UTF-8 bytes of the text.
        /// </summary>
        public static byte[] ConvertToByteArray(this string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Returns the text of UTF-8 bytes.
        /// </summary>
        public static string ConvertToString(this byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }
    }
}
