/*
 * Json.NET shape of a survey request describing the device, locale and region. Keys are camelCase
 * except "roworprc", and through Serialization<SurveyInfo> it gets FromJson, ToJson and
 * ToIntentedJson.
 */
using Newtonsoft.Json;

namespace UsageReminder.Model
{
    public class SurveyInfo : Serialization<SurveyInfo>
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("country")]
        public string Country { get; set; }
        [JsonProperty("npsId")]
        public string NpsId { get; set; }
        [JsonProperty("roworprc")]
        public string RowOrPRC { get; set; }
        /// <summary>
        /// The only numeric field: a missing "days" key leaves 0, and Json.NET throws on a value it
        /// cannot read as an integer.
        /// </summary>
        [JsonProperty("days")]
        public int Days { get; set; }
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
        [JsonProperty("locale")]
        public string Locale { get; set; }
        [JsonProperty("geo")]
        public string Geo { get; set; }
        [JsonProperty("productName")]
        public string ProductName { get; set; }
        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }
        [JsonProperty("ramSize")]
        public string RAMSize { get; set; }
        [JsonProperty("storageCapacity")]
        public string StorageCapacity { get; set; }
        [JsonProperty("brand")]
        public string Brand { get; set; }
        [JsonProperty("mtm")]
        public string Mtm { get; set; }
        [JsonProperty("cpu")]
        public string CPU { get; set; }
        /// <summary>
        /// The one list-valued field: a JSON array of strings, one entry per GPU; a missing key
        /// leaves the array null.
        /// </summary>
        [JsonProperty("gpuList")]
        public string[] GPUList { get; set; }
        [JsonProperty("enclosureType")]
        public string EnclosureType { get; set; }
        [JsonProperty("segment")]
        public string Segment { get; set; }
    }
}
