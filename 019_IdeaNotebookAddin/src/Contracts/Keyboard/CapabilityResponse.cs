using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Keyboard
{
    public class CapabilityResponse
    {
        [JsonProperty("List")]
        public CapabilityList List { get; set; }
    }
}
