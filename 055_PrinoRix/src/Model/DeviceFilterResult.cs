/*
 * Carries the JSON "result" value that Util reads as the ignore tag.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace PrinoRix.Model
{
    public class DeviceFilterResult : Serialization<DeviceFilterResult>
    {
        [JsonProperty("result")]
        public object Result;
    }
}
