using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeviceSettingsHeartbeatAddin.Model.SEMetrics
{
    public class SEMetricsResponse
    {
        [JsonProperty("SettingList")]
        public List<Setting> SettingList { get; set; } = new List<Setting>();
    }
}
