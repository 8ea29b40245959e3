using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.BatteryInformation
{
    public class BatteryInformationResponse
    {
        [JsonProperty("BatteryInformationList")]
        public BatteryInformation[] BatteryInformationList { get; set; }
    }
}
