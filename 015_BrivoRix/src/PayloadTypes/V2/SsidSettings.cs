/*
 * Two small request bodies keyed by network name: DeleteSsid carries only "name", while SafeSsid
 * adds an "isSafe" flag, and both are always written in full.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace BrivoRix.PayloadTypes.V2
{
    public class DeleteSsid : Serialization<DeleteSsid>
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
    }

    public class SafeSsid : Serialization<SafeSsid>
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "isSafe")]
        public bool IsSafe { get; set; }
    }
}
