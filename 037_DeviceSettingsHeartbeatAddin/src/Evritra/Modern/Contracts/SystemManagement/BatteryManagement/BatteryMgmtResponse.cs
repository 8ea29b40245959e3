using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Modern.Contracts.SystemManagement.BatteryManagement
{
    public class BatteryMgmtResponse
    {
        [JsonProperty("SettingList")]
        public List<Evritra.Modern.Contracts.Battery.Common.Setting> SettingList { get; set; } = new List<Evritra.Modern.Contracts.Battery.Common.Setting>();
    }
}
