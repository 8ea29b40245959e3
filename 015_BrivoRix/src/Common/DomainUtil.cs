using System;
using System.Text.RegularExpressions;

namespace BrivoRix.Common
{
    /// <summary>
    /// Checks blocked-domain entries and reduces an address (as typed or shown in a browser's
    /// address bar) to its host name, e.g. "https://www.youtube.com/watch?v=1" gives "youtube.com".
    /// </summary>
    public static class DomainUtil
    {
        private static readonly Regex UrlRegex = new Regex(
            @"^(https?://)?([a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?\.)+[a-z]{2,63}(:\d{1,5})?([/?#]\S*)?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static bool ValidateUrlWithRegex(string url)
        {
            return !string.IsNullOrWhiteSpace(url) && UrlRegex.IsMatch(url.Trim());
        }

        public static string ParseDomain(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return string.Empty;
            }

            var host = url.Trim().ToLowerInvariant();
            var scheme = host.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                host = host.Substring(scheme + 3);
            }

            var end = host.IndexOfAny(new[] { '/', '?', '#', ':' });
            if (end >= 0)
            {
                host = host.Substring(0, end);
            }

            return host.StartsWith("www.") ? host.Substring(4) : host;
        }
    }
}
