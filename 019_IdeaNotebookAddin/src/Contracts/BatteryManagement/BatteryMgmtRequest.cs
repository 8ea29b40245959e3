using System;
using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.BatteryManagement
{
    public class BatteryMgmtRequest
    {
        [JsonProperty("ResponseDuration")]
        public TimeSpan? ResponseDuration { get; set; }

        [JsonProperty("BatteryChargeMode")]
        public BatteryChargeModeType? BatteryChargeMode { get; set; }

        [JsonProperty("BatteryNightChargeMode")]
        public BatteryNightChargeModeType? BatteryNightChargeMode { get; set; }
    }
}
