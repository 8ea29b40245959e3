using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evritra.Modern.Contracts.BatteryManagement.BatteryWarranty
{
    public class BatteryWarranty
    {
        [JsonProperty("Upgrade")]
        public List<JToken> Upgrade { get; set; }
    }
}
