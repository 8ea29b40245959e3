using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// A network adapter's MAC address as listed in the scan log header.
    /// </summary>
    [JsonObject]
    public class NetworkInterfaceEntry
    {
        [JsonProperty("index")]
        public string Index { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("mac")]
        public string MAC { get; set; }
    }
}
