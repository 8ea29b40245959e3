/*
 * String extensions that parse dates with exact invariant-culture formats and ensure a path ends
 * with a directory separator.
 */
using System;
using System.Globalization;
using System.IO;

namespace NormeVik.Core.Utils
{
    public static class StringExtensionsUtils
    {
        public static DateTime ToDateTime(this string date, string dateFormat) => DateTime.ParseExact(date, dateFormat, CultureInfo.InvariantCulture);

        public static DateTimeOffset ToDateTimeOffset(this string date, string dateFormat) => DateTimeOffset.ParseExact(date, dateFormat, CultureInfo.InvariantCulture);

        public static string AddTrailingDirectorySeparator(this string path)
        {
            string directorySeparatorChar = Path.DirectorySeparatorChar.ToString();
            string altDirectorySeparatorChar = Path.AltDirectorySeparatorChar.ToString();

            // remove any trailing white space
            path = path.TrimEnd(Array.Empty<char>());

            // A path that already ends with either separator is returned as trimmed, with no
            // separator added.
            if (path.EndsWith(directorySeparatorChar) ||
                path.EndsWith(altDirectorySeparatorChar))
            {
                return path;
            }
            else if (path.Contains(altDirectorySeparatorChar))
            {
                // A path that already uses the alternate separator gets that one appended. On
                // Windows, "C:/data" becomes "C:/data/", while "C:\data" falls through to the
                // primary separator and becomes "C:\data\".
                return path + altDirectorySeparatorChar;
            }
            else
            {
                return path + directorySeparatorChar;
            }
        }
    }
}
