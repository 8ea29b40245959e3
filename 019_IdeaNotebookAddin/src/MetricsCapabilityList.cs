using System.Collections.Generic;
using Evritra.Modern.Contracts.Keyboard;
using Newtonsoft.Json;

namespace BatteryManagementContract.BatteryManagement
{
    /// <summary>
    /// Payload of the battery-management capability metrics: one key/value pair per finding.
    /// </summary>
    public class MetricsCapabilityList
    {
        [JsonProperty("CapabilityList")]
        public List<Capability> CapabilityList { get; set; } = new List<Capability>();
    }
}
