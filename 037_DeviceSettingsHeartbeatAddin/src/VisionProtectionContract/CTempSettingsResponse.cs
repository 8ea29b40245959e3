using Newtonsoft.Json;

namespace VisionProtectionContract
{
    public class CTempSettingsResponse
    {
        [JsonProperty("List")]
        public SettingList List { get; set; }
    }
}
