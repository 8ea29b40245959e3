using SelveZo.SystemUtil;
using Newtonsoft.Json;

namespace SelveZo.PayloadTypes
{
    public sealed class LogoSettingResponse : Evritra.VantageService.Utilities.SerializeUtil.Serialization<LogoSettingResponse>
    {
        [JsonProperty("result")] public bool Result { get; set; }
        [JsonProperty("errorCode")] public LogoSettingError ErrorCode { get; set; }
    }
}
