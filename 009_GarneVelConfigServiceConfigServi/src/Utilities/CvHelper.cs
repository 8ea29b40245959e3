using System;
using System.Security.Cryptography;
using System.Text;

namespace GarneVel.Utilities.CVHelper.Validation
{
    public static class CvHelper
    {
        /// <summary>
        /// SHA-256 of the strings in order, as uppercase hex with no separators. Each string is
        /// preceded by its length, so ("a","bc") and ("ab","c") differ; null counts as empty.
        /// </summary>
        public static string GetStringHash(string[] values)
        {
            var builder = new StringBuilder();
            foreach (var value in values ?? new string[0])
            {
                var text = value ?? string.Empty;
                builder.Append(text.Length).Append(':').Append(text);
            }
            using (SHA256 sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString()));
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
    }
}
