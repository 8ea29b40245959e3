using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.BatteryInformation
{
    public class BatteryInformation
    {
        [JsonProperty("ManufactureName")]
        public string ManufactureName { get; set; }

        [JsonProperty("DesignCapacity")]
        public double DesignCapacity { get; set; }

        [JsonProperty("FullChargeCapacity")]
        public double FullChargeCapacity { get; set; }

        [JsonProperty("CycleCount")]
        public int CycleCount { get; set; }
    }
}
