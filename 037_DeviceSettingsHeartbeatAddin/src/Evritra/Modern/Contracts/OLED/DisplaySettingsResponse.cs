using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.OLED
{
    public class DisplaySettingsResponse
    {
        [JsonProperty("List")]
        public SettingList List { get; set; }
    }
}
