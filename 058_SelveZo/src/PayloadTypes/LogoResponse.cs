using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class LogoResponse : Evritra.VantageService.Utilities.SerializeUtil.Serialization<LogoResponse>
    {
        [JsonProperty("logoBase64")] public string LogoBase64 { get; set; }
        [JsonProperty("logoFilePath")] public string LogoFilePath { get; set; }
        [JsonProperty("width")] public int Width { get; set; }
        [JsonProperty("height")] public int Height { get; set; }
        [JsonProperty("fileSize")] public long FileSize { get; set; }
        [JsonProperty("fileHash")] public string FileHash { get; set; }
    }
}
