/*
 * Holds fixed URL parts and a settable route root, and tests whether a domain begins with the
 * prefix.
 */
using System;

namespace DraneVo.Config
{
    public sealed class ConfigAgent
    {
        public static readonly string BaseUrlPrefix = "https://vantage.csw.evritra.com/v1/web/";

        public static readonly string BaseUrlSuffix = "/default/";

        public static string RouteRoot { get; set; }

        public static bool IsTrustedDomain(string domain)
        {
            // Null or empty yields false; matching ignores case.
            return (!string.IsNullOrEmpty(domain)) && domain.StartsWith(BaseUrlPrefix, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
