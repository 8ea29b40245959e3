/*
 * JSON model carrying one Entry string under the property name Entry.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace QuabeTec.Model
{
    public class CapabilityParameter : Serialization<CapabilityParameter>
    {
        [JsonProperty("Entry")]
        public string Entry { get; set; }
    }
}
