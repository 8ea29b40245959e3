using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Evritra.Uds.ClientEvents.Utilities
{
    /// <summary>
    /// Provides utility methods for string manipulation, encoding, and hashing operations.
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// Computes a SHA-256 hash for the input string.
        /// </summary>
        /// <param name="value">String to be hashed</param>
        /// <returns>Consistent hash of input string</returns>
        public static string GetSha256hash(string value)
        {
            using SHA256 sha256 = SHA256.Create();
            // Null hashes the same as an empty string; the output is always 64 lowercase hex
            // characters.
            return string.Concat(sha256.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)).Select(item => item.ToString("x2")));
        }

        /// <summary>
        /// Strips unwanted characters from input string - allows letters, spaces, numbers, and various punctuation characters: "_.,-()" (underscore, period, comma, hyphen, parentheses).
        /// </summary>
        /// <param name="input">Text to be sanitized</param>
        /// <returns>Sanitized text</returns>
        public static string Sanitize(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            // The character class already strips newlines, tabs and carriage returns, so the later
            // Replace calls find nothing left.
            var regex = new Regex(@"[^a-zA-Z0-9 _.,\-\(\)]");
            return regex.Replace(input, string.Empty)
                .Replace("\n", string.Empty)
                .Replace("\t", string.Empty)
                .Replace("\r", string.Empty);
        }

        /// <summary>
        /// Decodes a url-safe base64 encoded string into its original binary format
        /// </summary>
        /// <param name="input">URL-safe base64 encoded text</param>
        /// <returns>Decoded bytes</returns>
        public static byte[] Base64UrlDecode(string input)
        {
            // This maps the URL-safe alphabet back to standard base64 before padding is restored.
            var safeBase64 = input
                .Replace('-', '+')
                .Replace('_', '/');

            // A remainder of 1 is never valid base64 and gets no padding, so the decode below
            // throws.
            switch (safeBase64.Length % 4)
            {
                case 2: safeBase64 += "=="; break;
                case 3: safeBase64 += "="; break;
            }

            return Convert.FromBase64String(safeBase64);
        }

        /// <summary>
        /// Converts a url-safe base64 encoded string into an original string
        /// </summary>
        /// <param name="input">URL-safe base64 encoded text</param>
        /// <returns>Original string</returns>
        public static string Base64UrlDecodeAsString(string input)
        {
            var bytes = Base64UrlDecode(input);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
