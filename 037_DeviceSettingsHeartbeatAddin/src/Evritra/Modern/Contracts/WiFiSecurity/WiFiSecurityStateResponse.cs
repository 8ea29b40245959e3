using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.WiFiSecurity
{
    public class WiFiSecurityStateResponse
    {
        [JsonProperty("State")]
        public WiFiSecurityState State { get; set; }
    }
}
