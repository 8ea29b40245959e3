/*
 * JSON envelope for an internal call, pairing a "Command" name with a "Payload" string; both are
 * public fields rather than properties.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettingsHeartbeatAddin.Model.ZeroTouch
{
    [ExcludeFromCodeCoverage]
    [JsonObject]
    public class InternalRequest : Serialization<InternalRequest>
    {
        [JsonProperty(PropertyName = "Command")]
        public string Command;

        [JsonProperty(PropertyName = "Payload")]
        public string Payload;
    }
}
