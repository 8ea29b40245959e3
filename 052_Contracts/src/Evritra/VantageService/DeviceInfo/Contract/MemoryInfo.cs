/*
 * Describes one memory module: a type string, a size in bytes and a serial number. ToString and
 * ToJson both emit the same Newtonsoft JSON, and FromJson reads it back.
 */
using Newtonsoft.Json;

namespace Evritra.VantageService.DeviceInfo.Contract
{
    [JsonObject]
    public sealed class MemoryInfo
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// A long, so a missing key deserializes as 0 rather than null. For example, 8 GiB is
        /// 8589934592.
        /// </summary>
        [JsonProperty("sizeInBytes")]
        public long SizeInBytes { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static MemoryInfo FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<MemoryInfo>(jsonPayload);
        }        
    }
}
