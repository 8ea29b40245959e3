using Newtonsoft.Json;

namespace Common.Model
{
    /// <summary>
    /// The device block of an upload envelope.
    /// </summary>
    internal class DeviceInfo
    {
        [JsonProperty(PropertyName = "os")]
        public string OperatingSystem { get; set; }

        [JsonProperty(PropertyName = "os_version")]
        public string OSVersion { get; set; }

        [JsonProperty(PropertyName = "language")]
        public string Language { get; set; }

        [JsonProperty(PropertyName = "geo")]
        public string Geography { get; set; }

        [JsonProperty(PropertyName = "brand")]
        public string Brand { get; set; }

        [JsonProperty(PropertyName = "sub_brand")]
        public string SubBrand { get; set; }

        [JsonProperty(PropertyName = "family")]
        public string Family { get; set; }

        [JsonProperty(PropertyName = "mtm")]
        public string MTM { get; set; }

        [JsonProperty(PropertyName = "device_id")]
        public string DeviceID { get; set; }

        [JsonProperty(PropertyName = "transmission_date")]
        public string TransmissionDate { get; set; }
    }
}
