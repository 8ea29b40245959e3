/*
 * Defines two JSON payload shapes, each with integer "step" and "status" properties serialized
 * under those lowercase names and built on the Serialization helper base.
 */
namespace SmartDisplayAddin
{
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.SerializeUtil;
    using Newtonsoft.Json;

    [JsonObject]
    public class SmartWirelessEventArgs : Serialization<SmartWirelessEventArgs>
    {
        [JsonProperty("step")]
        public int Step { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }
    }

    public class WiFiRecoveryStatusChangeEvent : Serialization<SmartWirelessEventArgs>
    {
        [JsonProperty("step")]
        public int Step { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }
    }
}
