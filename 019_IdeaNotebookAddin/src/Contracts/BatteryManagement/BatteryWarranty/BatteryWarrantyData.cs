using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.BatteryManagement.BatteryWarranty
{
    public class BatteryWarrantyData
    {
        [JsonProperty("ServerToday")]
        public string ServerToday { get; set; }

        [JsonProperty("MachineWarranty")]
        public MachineWarranty MachineWarranty { get; set; }

        [JsonProperty("Type")]
        public MachineType? Type { get; set; }

        [JsonProperty("BatteryWarranty")]
        public BatteryWarranty BatteryWarranty { get; set; }
    }
}
