/*
 * Holds a JSON payload with a string "status" and an integer "times", using the Serialization
 * helper base for its conversion.
 */
namespace SmartDisplayAddin
{
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.SerializeUtil;
    using Microsoft.Win32;
    using Newtonsoft.Json;

    [JsonObject]
    public class WiFiRecoveryNumEvent : Serialization<WiFiRecoveryNumEvent>
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("times")]
        public int Times { get; set; }
    }
}
