using Newtonsoft.Json;

namespace Evritra.Modern.Plugins.Core.PointingDeviceContracts
{
    public class Capability
    {
        [JsonProperty("key")]
        public string key { get; set; }

        [JsonProperty("value")]
        public string value { get; set; }
    }
}
