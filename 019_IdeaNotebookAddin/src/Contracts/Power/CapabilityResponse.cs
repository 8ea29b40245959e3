using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Power
{
    public class CapabilityResponse
    {
        [JsonProperty("Capabilities")]
        public int Capabilities { get; set; }
    }
}
