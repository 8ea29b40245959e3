/*
 * Re-formats a timestamp string from one exact input format to another output format.
 */
using System;
using System.Globalization;

using Evritra.VantageService.Utilities.LogUtil;

namespace NormeVik.Core.Utils
{
    public static class DateUtils
    {
        public static string FormatTimestamp(string timestamp, string timestampFormat, string outputFormat)
        {
            string result;

            // Parsing uses the invariant culture, but ToString uses the current culture. A parse
            // failure or null input is logged as a warning and returns an empty string.
            try
            {
                result = DateTime.ParseExact(timestamp, timestampFormat, CultureInfo.InvariantCulture).ToString(outputFormat);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Warn, $"Couldn't format date: {ex.Message}");
                result = string.Empty;
            }

            return result;
        }
    }
}
