using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.PowerProfile
{
    public class PowerAgenda
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Enabled")]
        public PowerAgendaStatusType Enabled { get; set; }
    }
}
