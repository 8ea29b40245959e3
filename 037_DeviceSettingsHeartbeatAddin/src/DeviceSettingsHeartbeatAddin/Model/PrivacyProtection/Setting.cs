using Newtonsoft.Json;

namespace DeviceSettingsHeartbeatAddin.Model.PrivacyProtection
{
    public class Setting
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }
    }
}
