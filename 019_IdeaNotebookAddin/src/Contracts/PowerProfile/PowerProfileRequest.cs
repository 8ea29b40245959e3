using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.PowerProfile
{
    public class PowerProfileRequest
    {
        [JsonProperty("PowerPlan")]
        public string PowerPlan { get; set; }

        [JsonProperty("USBChargingMode")]
        public bool? USBChargingMode { get; set; }
    }
}
