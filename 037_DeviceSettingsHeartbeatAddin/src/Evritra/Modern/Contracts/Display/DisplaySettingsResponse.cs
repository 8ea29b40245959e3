using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Display
{
    public class DisplaySettingsResponse
    {
        [JsonProperty("List")]
        public SettingList List { get; set; }
    }
}
