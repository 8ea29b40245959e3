using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.Power
{
    public class PowerSettingsResponse
    {
        [JsonProperty("ErrorCode")]
        public int? ErrorCode { get; set; }

        [JsonProperty("IsDispatcher")]
        public bool? IsDispatcher { get; set; }

        [JsonProperty("ITSVersion")]
        public int? ITSVersion { get; set; }

        [JsonProperty("ITSMode")]
        public int? ITSMode { get; set; }

        [JsonProperty("IsAutoTransitionEnabled")]
        public bool? IsAutoTransitionEnabled { get; set; }

        [JsonProperty("ShowGeekAsCreator")]
        public bool? ShowGeekAsCreator { get; set; }

        [JsonProperty("ShowBsmAsQuietBsm")]
        public bool? ShowBsmAsQuietBsm { get; set; }
    }
}
