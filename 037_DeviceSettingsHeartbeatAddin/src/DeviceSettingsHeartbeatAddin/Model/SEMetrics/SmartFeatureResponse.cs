using Newtonsoft.Json;
using System.Collections.Generic;

namespace DeviceSettingsHeartbeatAddin.Model.SEMetrics
{
    public class SmartFeatureResponse
    {
        [JsonProperty("SettingList")]
        public List<Setting> SettingList { get; set; } = new List<Setting>();
    }
}
