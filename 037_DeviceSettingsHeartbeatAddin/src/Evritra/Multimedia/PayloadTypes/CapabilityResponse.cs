using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Multimedia.PayloadTypes
{
    public class CapabilityResponse
    {
        [JsonProperty("CapabilityList")]
        public List<CapabilityList> CapabilityList { get; set; } = new List<CapabilityList>();
    }
}
