using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class DeviceSpec : Evritra.VantageService.Utilities.SerializeUtil.Serialization<DeviceSpec>
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("partName")] public string PartName { get; set; }
        [JsonProperty("serialNum")] public string SerialNum { get; set; }
    }
}
