/*
 * Carries BIOS and system identification strings for device-info payloads, with each property
 * mapped to a camelCase JSON name. FromJson uses Newtonsoft defaults, so unknown JSON properties
 * are ignored and missing ones stay null. ToString and ToJson return the same serialized text.
 */
using Newtonsoft.Json;

namespace GarneVel.CoreAddin.PayloadTypes.DeviceInfo
{
    [JsonObject]
    public sealed class BiosInfo
    {
        [JsonProperty("manufacturer")] public string Manufacturer { get; set; }

        [JsonProperty("biosVersion")] public string BiosVersion { get; set; }

        [JsonProperty("biosDate")] public string BiosDate { get; set; }

        [JsonProperty("ecVersion")] public string EcVersion { get; set; }
        [JsonProperty("family")] public string Family { get; set; }

        [JsonProperty("sku")] public string Sku { get; set; }

        [JsonProperty("enclosureType")] public string EnclosureType { get; set; }

        [JsonProperty("mtm")] public string Mtm { get; set; }

        [JsonProperty("mt")] public string Mt { get; set; }

        [JsonProperty("brand")] public string Brand { get; set; }

        [JsonProperty("subBrand")] public string SubBrand { get; set; }

        [JsonProperty("serialNumber")] public string SerialNumber { get; set; }

        /// <summary>
        /// A null payload makes JsonConvert throw ArgumentNullException, while the JSON literal
        /// null returns a null object.
        /// </summary>
        public static BiosInfo FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<BiosInfo>(jsonPayload);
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
