using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.ThinkKBDManager
{
    public class CapabilityResponse
    {
        [JsonProperty("List")]
        public CapabilityList List { get; set; }
    }
}
