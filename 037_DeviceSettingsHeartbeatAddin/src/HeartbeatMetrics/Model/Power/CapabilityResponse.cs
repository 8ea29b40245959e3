using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.Power
{
    public class CapabilityResponse
    {
        [JsonProperty("Capabilities")]
        public CapabilityType Capabilities { get; set; }
    }
}
