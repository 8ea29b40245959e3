/*
 * JSON reply envelope with an integer "ErrorCode", an "ErrorDesc" text and a "Payload" string; all
 * three are public fields, and ErrorCode is 0 when unset.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettingsHeartbeatAddin.Model.ZeroTouch
{
    [ExcludeFromCodeCoverage]
    [JsonObject]
    public class InternalResponse : Serialization<InternalResponse>
    {
        [JsonProperty(PropertyName = "ErrorCode")]
        public int ErrorCode;

        [JsonProperty(PropertyName = "ErrorDesc")]
        public string ErrorDesc;

        [JsonProperty(PropertyName = "Payload")]
        public string Payload;
    }
}
