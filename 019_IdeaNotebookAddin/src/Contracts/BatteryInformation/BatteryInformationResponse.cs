using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.BatteryInformation
{
    public class BatteryInformationResponse
    {
        [JsonProperty("BatteryInformationList")]
        public BatteryInformation[] BatteryInformationList { get; set; }
    }
}
