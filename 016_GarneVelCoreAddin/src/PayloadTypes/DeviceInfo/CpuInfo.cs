/*
 * Holds processor name, vendor, type and address width as JSON-mapped strings, with FromJson,
 * ToString and ToJson all working through Newtonsoft's default settings.
 */
using Newtonsoft.Json;

namespace GarneVel.CoreAddin.PayloadTypes.DeviceInfo
{
    [JsonObject]
    public sealed class CpuInfo
    {
        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("vendor")] public string Vendor { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        /// <summary>
        /// Declared as a string, so it is written to JSON as a quoted value, not a number.
        /// </summary>
        [JsonProperty("addressWidth")] public string AddressWidth { get; set; }

        public static CpuInfo FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<CpuInfo>(jsonPayload);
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
