using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.BatteryManagement
{
    public class BatteryMgmtResponse
    {
        [JsonProperty("BatteryNightChargeMode")]
        public BatteryNightChargeModeType? BatteryNightChargeMode { get; set; }
    }
}
