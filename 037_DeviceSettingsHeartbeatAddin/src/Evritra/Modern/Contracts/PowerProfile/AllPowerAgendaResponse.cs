using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Modern.Contracts.PowerProfile
{
    public class AllPowerAgendaResponse
    {
        [JsonProperty("AllPowerAgendas")]
        public List<PowerAgenda> AllPowerAgendas { get; set; } = new List<PowerAgenda>();
    }
}
