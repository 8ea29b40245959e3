using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.PowerProfile
{
    public class CapabilityResponse
    {
        [JsonProperty("Capabilities")]
        public int Capabilities { get; set; }
    }
}
