using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Multimedia.PayloadTypes
{
    public class CapabilityList
    {
        [JsonProperty("Capability")]
        public List<Capability> Capability { get; set; } = new List<Capability>();
    }
}
