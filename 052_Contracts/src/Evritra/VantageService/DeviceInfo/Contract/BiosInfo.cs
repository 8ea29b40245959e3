/*
 * Holds BIOS and machine identity fields, all as strings under camelCase JSON keys, and converts
 * itself to and from JSON with Newtonsoft. ToString and ToJson produce identical text, so any
 * place that formats an instance writes the full payload, serial number included. FromJson
 * reverses this: unknown keys are ignored and missing ones stay null.
 */
using Newtonsoft.Json;

namespace Evritra.VantageService.DeviceInfo.Contract
{
    [JsonObject]
    public sealed class BiosInfo
    {
        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Dates are kept as text, so no date format is checked or parsed.
        /// </summary>
        [JsonProperty("biosVersion")]
        public string BiosVersion { get; set; }

        [JsonProperty("biosDate")]
        public string BiosDate { get; set; }

        [JsonProperty("ecVersion")]
        public string EcVersion { get; set; }

        [JsonProperty("family")]
        public string Family { get; set; }

        [JsonProperty("sku")]
        public string Sku { get; set; }

        [JsonProperty("enclosureType")]
        public string EnclosureType { get; set; }

        [JsonProperty("mtm")]
        public string Mtm { get; set; }

        [JsonProperty("mt")]
        public string Mt { get; set; }

        [JsonProperty("brand")]
        public string Brand { get; set; }

        [JsonProperty("subBrand")]
        public string SubBrand { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Same output as ToJson, so string interpolation or logging of an instance emits the
        /// complete JSON.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// The JSON literal null yields a null result, and a null argument makes Newtonsoft throw
        /// ArgumentNullException.
        /// </summary>
        public static BiosInfo FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<BiosInfo>(jsonPayload);
        }        
    }
}
