using Newtonsoft.Json;
using System.Collections.Generic;

namespace HeartbeatMetrics.Model.ThinkKBDManager
{
    public class UDKTypeList
    {
        [JsonProperty("Items")]
        public List<UDKType> Items { get; set; } = new List<UDKType>();
    }
}
