using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class LogoDIYRequest : Evritra.VantageService.Utilities.SerializeUtil.Serialization<LogoDIYRequest>
    {
        [JsonProperty("logoFilePath")] public string LogoFilePath { get; set; }
        [JsonProperty("defaultWidth")] public uint DefaultWidth { get; set; }
        [JsonProperty("defaultHeight")] public uint DefaultHeight { get; set; }
        [JsonProperty("fileHash")] public string FileHash { get; set; }
    }
}
