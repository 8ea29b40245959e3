using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class DeviceSpecWrapper : Evritra.VantageService.Utilities.SerializeUtil.Serialization<DeviceSpecWrapper>
    {
        [JsonProperty("orgSpecList")] public DeviceSpec[] OrgSpecList { get; set; }
        [JsonProperty("currentSpecList")] public DeviceSpec[] CurrentSpecList { get; set; }
    }
}
