/*
 * Json.NET result whose "result" value stays dynamic, so its shape is resolved at runtime.
 */
using Newtonsoft.Json;

namespace UsageReminder.Model
{
    public class DeviceFilterResult : Serialization<DeviceFilterResult>
    {
        [JsonProperty("result")]
        public dynamic Result;
    }
}
