using System;

namespace Evritra.VantageService.Utilities.StringUtil
{
    /// <summary>
    /// String helpers that net48 lacks.
    /// </summary>
    public static class StringExtension
    {
        public static bool Contains(this string text, string value, StringComparison comparison)
        {
            return text.IndexOf(value, comparison) >= 0;
        }
    }
}
