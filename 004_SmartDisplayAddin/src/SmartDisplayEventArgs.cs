/*
 * Two small JSON objects: a step/status pair of integers, and the recovery-mode state that the
 * wireless responder fills and returns.
 */
using Evritra.VantageService.Utilities.SerializeUtil;

namespace SmartDisplayAddin
{
    [Newtonsoft.Json.JsonObject]
    public class SmartDisplayEventArgs : Serialization<SmartDisplayEventArgs>
    {
        [Newtonsoft.Json.JsonProperty("step")]
        public int Step { get; set; }
        [Newtonsoft.Json.JsonProperty("status")]
        public int Status { get; set; }
    }

    [Newtonsoft.Json.JsonObject]
    public class WiFiRecoveryStateResponse : Serialization<WiFiRecoveryStateResponse>
    {
        /// <summary>
        /// The responder sets this to open or close.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// Times is copied straight from the agent's repair-status call.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("times")]
        public int Times { get; set; }
    }
}
