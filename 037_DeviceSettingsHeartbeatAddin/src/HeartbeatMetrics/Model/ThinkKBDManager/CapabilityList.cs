using Newtonsoft.Json;
using System.Collections.Generic;

namespace HeartbeatMetrics.Model.ThinkKBDManager
{
    public class CapabilityList
    {
        [JsonProperty("Items")]
        public List<Capability> Items { get; set; } = new List<Capability>();
    }
}
