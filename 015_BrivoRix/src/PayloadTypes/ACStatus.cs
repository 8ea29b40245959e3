/*
 * Carries one flag under the JSON key "isAC"; since a bool is never null, the Ignore setting never
 * drops it from the output.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Runtime.InteropServices.ComTypes;

namespace BrivoRix.PayloadTypes
{
    public class ACStatus : Serialization<ACStatus>
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "isAC")]
        public bool IsAC { get; set; }
    }
}
