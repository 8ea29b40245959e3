/*
 * Pairs a GPU name with a utilization figure for JSON payloads, converted through Newtonsoft
 * defaults.
 */
using Newtonsoft.Json;

namespace GarneVel.CoreAddin.PayloadTypes.DeviceInfo
{
    [JsonObject]
    public sealed class Gpu
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// A double, so when the field is absent from the input it reads as 0, not null.
        /// </summary>
        [JsonProperty("utilization")]
        public double Utilization { get; set; }

        public static Gpu FromJson(string jsonPayload)
        {
            return JsonConvert.DeserializeObject<Gpu>(jsonPayload);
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
