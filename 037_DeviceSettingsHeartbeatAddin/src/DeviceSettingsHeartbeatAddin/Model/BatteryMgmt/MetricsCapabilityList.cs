using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeviceSettingsHeartbeatAddin.Model.BatteryMgmt
{
    public class MetricsCapabilityList
    {
        [JsonProperty("CapabilityList")]
        public List<HeartbeatMetrics.Model.Power.Capability> CapabilityList { get; set; } = new List<HeartbeatMetrics.Model.Power.Capability>();
    }
}
