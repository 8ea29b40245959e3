using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.BatteryInformation
{
    public class BatteryInformation
    {
        [JsonProperty("ChargeStatus")]
        public BatteryChargeStatusType? ChargeStatus { get; set; }

        [JsonProperty("RemainingPercent")]
        public int? RemainingPercent { get; set; }

        [JsonProperty("LifePercent")]
        public int? LifePercent { get; set; }
    }
}
