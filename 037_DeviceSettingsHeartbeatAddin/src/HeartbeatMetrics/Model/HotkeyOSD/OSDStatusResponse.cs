using Newtonsoft.Json;
using System.Collections.Generic;

namespace HeartbeatMetrics.Model.HotkeyOSD
{
    public class OSDStatusResponse
    {
        [JsonProperty("OSDList")]
        public List<OSDItem> OSDList { get; set; } = new List<OSDItem>();
    }
}
