using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Display
{
    public class CapabilityResponse
    {
        [JsonProperty("List")]
        public SettingList List { get; set; }
    }
}
