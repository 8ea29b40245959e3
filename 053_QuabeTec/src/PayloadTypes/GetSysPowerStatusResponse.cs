/*
 * Battery snapshot serialized as JSON: a status flag byte, a charge percentage and the remaining
 * time.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace QuabeTec.PayloadTypes
{
    public sealed class GetSysPowerStatusResponse : Serialization<GetSysPowerStatusResponse>
    {
        [JsonProperty(PropertyName = "BatteryFlag")]
        public byte BatteryFlag { get; set; }

        [JsonProperty(PropertyName = "Percentage")]
        public int Percentage { get; set; }

        /// <summary>
        /// A double, which the PowerManager handler fills with the TotalMinutes of the remaining
        /// discharge time.
        /// </summary>
        [JsonProperty(PropertyName = "RemainingTime")]
        public double RemainingTime { get; set; }
    }
}
