/*
 * Holds four CPU descriptors as strings under camelCase JSON keys. ToString and ToJson both return
 * the same Newtonsoft JSON, and FromJson reverses it, leaving any absent keys null.
 */
using Newtonsoft.Json;

namespace Evritra.VantageService.DeviceInfo.Contract
{
    [JsonObject]
    public sealed class CPUInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Stored as text, not as a number, so compare it as a string.
        /// </summary>
        [JsonProperty("addressWidth")]
        public string AddressWidth { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static CPUInfo FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<CPUInfo>(jsonPayload);
        }        
    }
}
