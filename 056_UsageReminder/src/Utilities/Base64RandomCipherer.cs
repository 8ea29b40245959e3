/*
 * Wraps text as Base64 between random runs of Base64 alphabet characters, with the two run lengths
 * written as leading digits so Decode can strip them.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace UsageReminder.Utilities
{
    public class Base64RandomCipherer
    {
        private const string _base64Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";

        public static string Encode(string content)
        {
            var base64Content = Convert.ToBase64String(Encoding.UTF8.GetBytes(content));
            var random = new Random();
            // Next(1, 10) yields 1 to 9, which keeps each length to the single digit that Decode
            // reads.
            int prefixSize = random.Next(1, 10);
            Task.Delay(10).Wait();
            int suffixSize = random.Next(1, 10);
            var prefix = GetRandomChars(_base64Chars, prefixSize);
            var suffix = GetRandomChars(_base64Chars, suffixSize);
            // Example: "hi" becomes "aGk="; with sizes 3 and 2 the output is "32", three padding
            // chars, "aGk=" and two padding chars, eleven characters in all.
            return $"{prefixSize}{suffixSize}{prefix}{base64Content}{suffix}";
        }

        public static string Decode(string content)
        {
            int prefixSize = int.Parse(content.Substring(0, 1));
            int suffixSize = int.Parse(content.Substring(1, 1));
            // For that 11-character input it skips 2 + 3 = 5 characters and keeps 11 - 2 - 3 - 2 =
            // 4. Input shorter than its stated sizes, or one that does not start with two digits,
            // throws.
            string base64Content = content.Substring(2 + prefixSize).Substring(0, content.Length - 2 - prefixSize - suffixSize);
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64Content)
        );
        }

        private static string GetRandomChars(string input, int n)
        {
            if (string.IsNullOrEmpty(input) || n <= 0)
            {
                return string.Empty;
            }

            if (n >= input.Length)
            {
                return input;
            }
            var r = new Random();
            var charArray = input.ToCharArray();
            var builder = new StringBuilder();
            // Characters are picked independently, so repeats are possible.
            while (builder.Length < n)
            {
                int j = r.Next(0, charArray.Length);
                builder.Append(charArray[j]);
            }

            return builder.ToString();
        }
    }
}
