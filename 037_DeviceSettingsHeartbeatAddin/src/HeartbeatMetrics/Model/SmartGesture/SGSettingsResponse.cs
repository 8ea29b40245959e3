using Newtonsoft.Json;
using System.Collections.Generic;

namespace HeartbeatMetrics.Model.SmartGesture
{
    public class SGSettingsResponse
    {
        [JsonProperty("SettingList")]
        public List<SGSetting> SettingList { get; set; } = new List<SGSetting>();
    }
}
