/*
 * Carries the device and app fields sent to the config service as a JSON header. The JsonProperty
 * attributes give the short names Newtonsoft.Json writes for each field.
 */
using Newtonsoft.Json;

using Evritra.VantageService.Utilities.SerializeUtil;

namespace GetConfig
{
    /// <summary>
    /// Request client specified by the uuid
    /// </summary>
    public class XAbParams : Serialization<XAbParams>
    {
        [JsonProperty("u_uid")]
        public string Uuid { get; set; }

        [JsonProperty("d_id")]
        public string DeviceId { get; set; }

        [JsonProperty("d_geo")]
        public string Geo { get; set; }

        [JsonProperty("d_lang")]
        public string Locale { get; set; }

        [JsonProperty("a_name")]
        public string Name { get; set; }

        [JsonProperty("a_ver")]
        public string Version { get; set; }

        [JsonProperty("a_category")]
        public string Category { get; set; }
    }
}
