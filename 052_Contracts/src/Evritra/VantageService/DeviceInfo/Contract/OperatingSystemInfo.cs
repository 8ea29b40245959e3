/*
 * Describes the operating system with camelCase JSON keys: SKU, name, version, bitness, first run
 * date, geo, locale and an S mode flag. ToString and ToJson give identical JSON, and FromJson
 * restores an instance, leaving absent string keys null.
 */
using Newtonsoft.Json;

namespace Evritra.VantageService.DeviceInfo.Contract
{
    [JsonObject]
    public sealed class OperatingSystemInfo
    {
        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("bitness")]
        public string Bitness { get; set; }

        /// <summary>
        /// Kept as a string, so no date format is checked or parsed.
        /// </summary>
        [JsonProperty("firstRunDate")]
        public string FirstRunDate { get; set; }

        [JsonProperty("geo")]
        public string Geo { get; set; }

        [JsonProperty("locale")]
        public string Locale { get; set; }

        /// <summary>
        /// A missing "isSmode" key deserializes as false.
        /// </summary>
        [JsonProperty("isSmode")]
        public bool IsSmode { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static OperatingSystemInfo FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<OperatingSystemInfo>(jsonPayload);
        }        
    }
}
