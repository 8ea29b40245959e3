/*
 * Request body naming one domain by "url", with an optional "rank" and an optional "is_blockable"
 * flag, both left out of the JSON when null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes
{
    public class AddDomainRequest : Serialization<AddDomainRequest>
    {
        [JsonProperty("rank", NullValueHandling = NullValueHandling.Ignore)]
        public int? Rank { get; set; }
        [JsonProperty("url")]
        public string Url { get; set; }
        [JsonProperty("is_blockable", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsBlockable { get; set; }
    }
}
