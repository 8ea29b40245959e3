using System;
using System.Collections.Generic;
using System.Globalization;

namespace Telrevex.Util
{
    public static class StringUtilities
    {
        /// <summary>
        /// Equal strings; with splitNumField the comparison does not regard case.
        /// </summary>
        public static bool Compare(string a, string b, bool splitNumField)
        {
            return string.Compare(a, b, splitNumField ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0;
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

        /// <summary>
        /// The return codes of a list (integers separated by spaces or commas); what is no integer is skipped.
        /// </summary>
        public static long[] ExtractDataFromRCString(string codes)
        {
            List<long> list = new List<long>();
            foreach (string code in Split(codes))
            {
                if (long.TryParse(code, out long value))
                    list.Add(value);
            }
            return list.ToArray();
        }

        /// <summary>
        /// A failure-code list: bit masks, decimal or hex ("0x..."), separated by spaces or commas.
        /// </summary>
        public static bool ValidateRCfailure(string codes)
        {
            string[] parts = Split(codes);
            if (parts.Length == 0)
                return false;
            foreach (string code in parts)
            {
                if (!TryParseMask(code, out _))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The bit masks of a failure-code list; what is no mask is skipped.
        /// </summary>
        public static long[] ExtractDataFromRCFailureString(string codes)
        {
            List<long> list = new List<long>();
            foreach (string code in Split(codes))
            {
                if (TryParseMask(code, out long value))
                    list.Add(value);
            }
            return list.ToArray();
        }

        private static string[] Split(string codes)
        {
            if (string.IsNullOrWhiteSpace(codes))
                return new string[0];
            return codes.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool TryParseMask(string code, out long value)
        {
            if (code.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return long.TryParse(code.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            return long.TryParse(code, out value);
        }
    }
}
