using Newtonsoft.Json;

namespace HeartbeatMetrics.Model.HotkeyOSD
{
    public class OSDItem
    {
        [JsonProperty("Type")]
        public OSDType Type { get; set; }

        [JsonProperty("Status")]
        public OSDStatusType Status { get; set; }
    }
}
