using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.BatteryManagement.BatteryWarranty
{
    public class MachineWarranty
    {
        [JsonProperty("StartDate")]
        public string StartDate { get; set; }
    }
}
