using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.BatteryManagement.BatteryWarranty
{
    public class BatteryWarrantyResponse
    {
        [JsonProperty("Data")]
        public BatteryWarrantyData Data { get; set; }
    }
}
