using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.BatteryInformation
{
    public class CapabilityResponse
    {
        [JsonProperty("Capabilities")]
        public int Capabilities { get; set; }
    }
}
