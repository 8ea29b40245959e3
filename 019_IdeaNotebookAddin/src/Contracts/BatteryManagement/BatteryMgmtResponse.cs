using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.BatteryManagement
{
    public class BatteryMgmtResponse
    {
        [JsonProperty("BatteryChargeMode")]
        public BatteryChargeModeType? BatteryChargeMode { get; set; }

        [JsonProperty("BatteryNightChargeMode")]
        public BatteryNightChargeModeType? BatteryNightChargeMode { get; set; }
    }
}
