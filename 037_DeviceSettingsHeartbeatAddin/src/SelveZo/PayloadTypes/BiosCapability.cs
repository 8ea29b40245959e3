using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public class BiosCapability
    {
        [JsonProperty("SupportGPUMode")]
        public int SupportGPUMode { get; set; }
    }
}
