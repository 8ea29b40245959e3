/*
 * Identifies the device by name, device id and product id as camelCase JSON strings; ToString and
 * ToJson give identical output, and FromJson leaves absent fields null.
 */
using Newtonsoft.Json;

namespace GarneVel.CoreAddin.PayloadTypes.DeviceInfo
{
    [JsonObject]
    public sealed class DeviceSpecInfo
    {
        [JsonProperty("deviceName")] public string DeviceName { get; set; }

        [JsonProperty("deviceId")] public string DeviceId { get; set; }

        [JsonProperty("productId")] public string ProductId { get; set; }

        public static DeviceSpecInfo FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<DeviceSpecInfo>(jsonPayload);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
