using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace QuabeTec.PayloadTypes
{
    /// <summary>
    /// 异常返回
    /// </summary>
    public sealed class ExceptionResponse : Serialization<ExceptionResponse>
    {
        /// <summary>
        /// 异常信息
        /// </summary>
        [JsonProperty(PropertyName = "Message")]
        public string Message { get; set; }
    }
}
