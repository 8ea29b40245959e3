/*
 * Upper-cases the first character using invariant rules and returns null or empty input unchanged,
 * so "scan" becomes "Scan".
 */
using System;

namespace NormeVik.Engine.Extensions
{
    public static class StringExtensions
    {
        public static string CapitalizeFirstLetter(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            return char.ToUpperInvariant(input[0]) + input.Substring(1);
        }
    }
}
