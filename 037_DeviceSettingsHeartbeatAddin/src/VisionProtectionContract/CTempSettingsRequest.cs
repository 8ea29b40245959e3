using Newtonsoft.Json;

namespace VisionProtectionContract
{
    public class CTempSettingsRequest
    {
        [JsonProperty("List")]
        public SettingList List { get; set; }
    }
}
