using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Modern.Contracts.SmartSense
{
    public class CapabilityResponse
    {
        [JsonProperty("CapabilityList")]
        public List<Capability> CapabilityList { get; set; } = new List<Capability>();
    }
}
