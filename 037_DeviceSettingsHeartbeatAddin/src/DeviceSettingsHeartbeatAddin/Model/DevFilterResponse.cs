/*
 * Carries the untyped "result" value of a device filter calc reply; callers cast it to string.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace DeviceSettingsHeartbeatAddin.Model
{
    public class DevFilterResponse : Serialization<DevFilterResponse>
    {
        [JsonProperty(PropertyName = "result")]
        public object Result { get; set; }
    }
}
