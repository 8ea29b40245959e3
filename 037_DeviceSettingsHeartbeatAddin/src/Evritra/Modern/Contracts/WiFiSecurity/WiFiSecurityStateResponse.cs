using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Evritra.Modern.Contracts.WiFiSecurity
{
    public class WiFiSecurityStateResponse
    {
        [JsonIgnore]
        public WiFiSecurityState State { get; set; }

        // The Wi-Fi security add-in answers the state as a key/value list.
        [JsonProperty("SettingList")]
        private JArray SettingList { set { State = new JObject(value.Select(s => new JProperty((string)s["key"], s["value"]))).ToObject<WiFiSecurityState>(); } }
    }
}
