/*
 * Stores UTC timestamps in add-in settings under a caller-chosen key using the round-trip "o"
 * format, so LoadTime parses them back with their UTC kind. It also checks whether a saved time is
 * at most one hour old.
 */
using System;

namespace SmartPerformanceUserAddin.Service
{
    public static class TimestampManager
    {
        public static void SaveCurrentTime(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", nameof(key));

            AddinSettingWrapper.Write(key, DateTime.UtcNow.ToString("o"));
        }

        public static DateTime LoadTime(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Key cannot be null or empty", nameof(key));

            return DateTime.Parse(AddinSettingWrapper.Read(key), null, System.Globalization.DateTimeStyles.RoundtripKind);
        }

        public static bool IsWithinOneHour(DateTime savedTimestamp)
        {
            var currentUtc = DateTime.UtcNow;

            // A saved time later than now counts as outside the window, so a clock set back never
            // makes it look fresh.
            if (savedTimestamp > currentUtc)
            {
                return false;
            }
            var difference = (currentUtc - savedTimestamp).TotalHours;
            // Saved at 10:00 UTC with now at 11:00 gives exactly 1.0 hours and returns true; at
            // 11:00:01 it returns false.
            return difference <= 1;
        }
    }
}
