/*
 * Builds a DateTime from parts, clamping the day to the month's length; time must be a 12-hour
 * "hh:mm tt" string.
 */
using System;
using System.Globalization;

namespace NormeVik.Core.Utils
{
    public class CustomDateTime
    {
        public static DateTime Create(int year, int month, int day, string time)
        {
            var lastDayOfMonth = DateTime.DaysInMonth(year, month);
            // For example, day 31 in April becomes 30.
            var clampedDay = Math.Min(day, lastDayOfMonth);

            return DateTime.ParseExact(string.Format("{0}-{1}-{2} {3}", year, month, clampedDay, time), "yyyy-M-d hh:mm tt", CultureInfo.InvariantCulture);
        }
    }
}
