using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.ThinkKBDManager
{
    public class SettingsResponse
    {
        [JsonProperty("List")]
        public SettingList List { get; set; }

        [JsonProperty("UDKTypeList")]
        public UDKTypeList UDKTypeList { get; set; }
    }
}
