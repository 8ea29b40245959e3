using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class ProcessItem : Evritra.VantageService.Utilities.SerializeUtil.Serialization<ProcessItem>
    {
        [JsonProperty("pid")] public string Pid { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("icon")] public string Icon { get; set; }
    }
}
