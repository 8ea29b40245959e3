using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evritra.Modern.Contracts.Keyboard
{
    public class CapabilityList
    {
        [JsonProperty("Items")]
        public List<Capability> Items { get; set; } = new List<Capability>();
    }
}
