using System;

namespace NormeVik.Core.Utils
{
    /// <summary>
    /// String helpers for payloads and names.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Removes every carriage return and line feed, so a payload pasted over several lines
        /// reads as one line. Null stays null.
        /// </summary>
        public static string TrimLineBreak(this string value)
        {
            return value?.Replace("\r", string.Empty).Replace("\n", string.Empty);
        }

        /// <summary>
        /// Compares two names ignoring case; two nulls are equal.
        /// </summary>
        public static bool Equals(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }
    }
}
