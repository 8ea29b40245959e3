using Newtonsoft.Json;
using System.Collections.Generic;

namespace HeartbeatMetrics.Model.ThinkKBDManager
{
    public class UDKType
    {
        [JsonProperty("UDKSettingsList")]
        public List<SettingList> UDKSettingsList { get; set; } = new List<SettingList>();
    }
}
