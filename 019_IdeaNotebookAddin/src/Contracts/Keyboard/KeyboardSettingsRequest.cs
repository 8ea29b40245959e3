using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Keyboard
{
    public class KeyboardSettingsRequest
    {
        [JsonProperty("List")]
        public SettingList List { get; set; }
    }
}
