/*
 * Maps the edition names and package family names held as constants to VantageType, and reads the
 * installed edition from the registry through a settable IRegistryQuery. String comparisons are
 * exact and case-sensitive. Each parser reports Consumer with false when nothing matches.
 */
using Evritra.VantageService.Utilities.RegistryUtil;

namespace BrivoRix.Common
{
    public class VantageManager
    {
        public const string COMMERCIALPFN = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";
        public const string CONSUMERPFN = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        public const string BAIYINGPFN = "E046963F.EvritraBaiYing_k1h2ywk1493x8";

        public const string COMMERCIAL = "Commercial";
        public const string CONSUMER = "Consumer";
        public const string BAIYING = "Baiying";

        public const string BAIYINGPN = "EvritraBaiying.exe";
        public const string VantageTypePath = @"SOFTWARE\Evritra\CompanionApp";

        /// <summary>
        /// Left null, GetVantageType cannot query and reports an empty string.
        /// </summary>
        public static IRegistryQuery RegistryQuery { get; set; }
        /// <summary>
        /// Recognizes only the consumer and commercial package names. The Baiying package name
        /// returns false, with type left as Consumer.
        /// </summary>
        public static bool TryParseFromPackageFamilyName(string pfn, out VantageType type)
        {
            type = VantageType.Consumer;
            if (pfn == CONSUMERPFN) return true;
            if (pfn == COMMERCIALPFN)
            {
                type = VantageType.Commercial;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Example: "Baiying" gives Baiying and true, while "baiying" or null gives false with
        /// Consumer.
        /// </summary>
        public static bool TryParse(string name, out VantageType type)
        {
            type = VantageType.Consumer;
            if(name == CONSUMER)
            {
                return true;
            }
            if (name == COMMERCIAL)
            {
                type = VantageType.Commercial;
                return true;
            }
            if (name == BAIYING)
            {
                type = VantageType.Baiying;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the enum name, such as "Commercial", or an empty string when the registry value
        /// is absent, unrecognized, or no query is set.
        /// </summary>
        public static string GetVantageType()
        {
            var vantageType = RegistryQuery?.QueryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\CompanionApp", "VantageType", true);
            if (TryParse(vantageType, out var type))
            {
                return type.ToString();
            }
            return string.Empty;
        }
    }
}
