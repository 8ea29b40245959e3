using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class HardwareInfo : Evritra.VantageService.Utilities.SerializeUtil.Serialization<HardwareInfo>
    {
        [JsonProperty("acpiVersion")] public string AcpiVersion { get; set; }
        [JsonProperty("amdPspVersion")] public string AmdPspVersion { get; set; }
        [JsonProperty("biosVersion")] public string BiosVersion { get; set; }
        [JsonProperty("ecVersion")] public string EcVersion { get; set; }
        [JsonProperty("meVersion")] public string MeVersion { get; set; }
        [JsonProperty("smBiosVersion")] public string SmBiosVersion { get; set; }
        [JsonProperty("uefiVersion")] public string UefiVersion { get; set; }
    }
}
