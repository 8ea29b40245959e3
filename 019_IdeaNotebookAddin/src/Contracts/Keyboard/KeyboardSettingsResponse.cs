using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Keyboard
{
    public class KeyboardSettingsResponse
    {
        [JsonProperty("List")]
        public SettingList List { get; set; }
    }
}
