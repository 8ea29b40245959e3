using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrevex.Util
{
    /// <summary>
    /// String checks used as extension methods.
    /// </summary>
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>
        /// Whether the list holds the value, ignoring case (invariant culture).
        /// </summary>
        public static bool ContainsInvariant(this IEnumerable<string> values, string value) =>
            values.Any(v => string.Equals(v, value, StringComparison.InvariantCultureIgnoreCase));
    }
}
