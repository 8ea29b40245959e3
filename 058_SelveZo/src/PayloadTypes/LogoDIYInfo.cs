using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class LogoDIYInfo : Evritra.VantageService.Utilities.SerializeUtil.Serialization<LogoDIYInfo>
    {
        [JsonProperty("logoDIYEnabled")] public bool LogoDIYEnabled { get; set; }
        [JsonProperty("horizontalResolution")] public uint HorizontalResolution { get; set; }
        [JsonProperty("verticalResolution")] public uint VerticalResolution { get; set; }
        [JsonProperty("logoSupportFormat")] public string[] LogoSupportFormat { get; set; }
        [JsonProperty("showWindowsLoading")] public bool ShowWindowsLoading { get; set; }
        [JsonProperty("freeEFISpace")] public long FreeEFISpace { get; set; }
    }
}
