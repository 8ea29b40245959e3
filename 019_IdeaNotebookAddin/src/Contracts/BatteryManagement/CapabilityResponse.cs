using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.BatteryManagement
{
    public class CapabilityResponse
    {
        [JsonProperty("Capabilities")]
        public int Capabilities { get; set; }
    }
}
