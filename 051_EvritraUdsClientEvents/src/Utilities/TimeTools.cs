using System;
using System.Globalization;

namespace Evritra.Uds.ClientEvents.Utilities
{
    /// <summary>
    /// A utility class providing invariant DateTime formatting methods
    /// </summary>
    internal class TimeTools
    {
        /// <summary>
        /// Gets the current UTC date and time
        /// </summary>
        public static DateTime Now
        {
            get
            {
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Converts a string in ISO 8601 format to a DateTime value
        /// </summary>
        /// <param name="timestamp">The DateTime string to convert</param>
        /// <returns>Converted datetime object</returns>
        public static DateTime FromString(string timestamp)
        {
            // The "O" round-trip format must match exactly; any other layout throws
            // FormatException. RoundtripKind keeps a "Z" value in UTC instead of local time.
            return DateTime.ParseExact(timestamp, "O", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Convert DateTime object to a string in ISO 8601 format
        /// </summary>
        /// <param name="timestamp">DateTime value to convert</param>
        /// <returns>ISO 8601 formatted string</returns>
        public static string ToString(DateTime timestamp)
        {
            // "O" keeps the Kind suffix and seven fractional digits, so FromString reads the value
            // back unchanged.
            return timestamp.ToString("O", CultureInfo.InvariantCulture);
        }
    }
}
