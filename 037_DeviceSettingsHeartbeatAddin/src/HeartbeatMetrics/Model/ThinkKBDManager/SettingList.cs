using Newtonsoft.Json;
using System.Collections.Generic;

namespace HeartbeatMetrics.Model.ThinkKBDManager
{
    public class SettingList
    {
        [JsonProperty("Items")]
        public List<Setting> Items { get; set; } = new List<Setting>();
    }
}
