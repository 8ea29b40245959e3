/*
 * Holds an optional auto-safety flag and a list of network profiles, each with a name and two
 * flags.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrivoRix.PayloadTypes.V2
{
    public class SsidFencingSettings : Serialization<SsidFencingSettings>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "isAutoSafety")]
        public bool? IsAutoSafety { get; set; }
        /// <summary>
        /// Starts empty, so a missing or null "ssidProfiles" leaves an empty list instead of null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ssidProfiles")]
        public List<SsidProfile> SsidProfiles { get; set; } = new List<SsidProfile>();
    }

    /// <summary>
    /// Its "name" and "isSafe" keys match those of SafeSsid.
    /// </summary>
    public class SsidProfile : Serialization<SsidProfile> {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "isSafe")]
        public bool IsSafe { get; set; }
        [JsonProperty(PropertyName = "isSecure")]
        public bool IsSecure { get; set; }
    }
}
