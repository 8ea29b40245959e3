using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;


namespace QuabeTec.PayloadTypes
{
    public class GetBatteryWidgetCapabilityResponse : Serialization<GetBatteryWidgetCapabilityResponse>
    {
        /// <summary>
        /// If capability supported, always be true.
        /// </summary>
        [JsonProperty(PropertyName = "IsAvailable")]
        public bool IsAvailable { get; set; }
    }
}
