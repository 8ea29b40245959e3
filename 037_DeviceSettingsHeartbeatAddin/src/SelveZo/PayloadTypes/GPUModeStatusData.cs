using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public class GPUModeStatusData
    {
        [JsonProperty("IGPUMode")]
        public int IGPUMode { get; set; }
    }
}
