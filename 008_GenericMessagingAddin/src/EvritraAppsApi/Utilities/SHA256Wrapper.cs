using System.Security.Cryptography;
using System.Text;

namespace EvritraAppsApi.Utilities
{
    /// <summary>
    /// SHA-256 of a UTF-8 string as lowercase hex; names the downloaded digest files.
    /// </summary>
    public static class SHA256Wrapper
    {
        public static string GetSha256Hash(string data)
        {
            using (var sha = SHA256.Create())
            {
                var builder = new StringBuilder();
                foreach (var b in sha.ComputeHash(Encoding.UTF8.GetBytes(data ?? string.Empty)))
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
