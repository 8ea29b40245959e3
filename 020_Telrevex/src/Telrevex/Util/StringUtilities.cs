using System;

namespace Telrevex.Util
{
    public static class StringUtilities
    {
        public static bool Compare(string a, string b, bool ignoreCase)
        {
            return string.Compare(a, b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0;
        }

        /// <summary>
        /// A return-code list: integers separated by spaces or commas.
        /// </summary>
        public static bool ValidateReturnCode(string codes)
        {
            if (string.IsNullOrWhiteSpace(codes))
                return false;
            foreach (string code in codes.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!long.TryParse(code, out _))
                    return false;
            }
            return true;
        }
    }
}
