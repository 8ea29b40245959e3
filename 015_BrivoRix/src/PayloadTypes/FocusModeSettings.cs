/*
 * Carries focus settings: an optional timer, a flag and a list of domain entries, with each field
 * dropped from the output when null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrivoRix.PayloadTypes
{
    public class FocusModeSettings : Serialization<FocusModeSettings>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "turnOffTimer")]
        public int? Timer { get; set; }
        /// <summary>
        /// The JSON key is "distractingDomains" even though the property is named BlockEnabled.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "distractingDomains")]
        public bool? BlockEnabled { get; set; }
        /// <summary>
        /// Starts as an empty list, so a missing or null "blockedDomains" leaves Domains empty
        /// rather than null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "blockedDomains")]
        public IList<BlockedDomain> Domains { get; set; } = new List<BlockedDomain>();
    }

    /// <summary>
    /// Uses the same "rank", "url" and "is_blockable" keys as AddDomainRequest under different
    /// property names, and adds a "delete" flag.
    /// </summary>
    public class BlockedDomain : Serialization<BlockedDomain>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "rank")]
        public int? Id { get; set; }
        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "is_blockable")]
        public bool? Enable { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "delete")]
        public bool? Deleted { get; set; }
    }
}
