using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.WiFiSecurity
{
    public class WiFiSecurityState
    {
        [JsonProperty("UserPreference")]
        public bool UserPreference { get; set; }

        [JsonProperty("IsEnabled")]
        public bool? IsEnabled { get; set; }

        [JsonProperty("IsSupported")]
        public bool? IsSupported { get; set; }

        [JsonProperty("SystemPolicy")]
        public bool? SystemPolicy { get; set; }
    }
}
