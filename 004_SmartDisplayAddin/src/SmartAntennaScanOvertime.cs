/*
 * Holds one integer status under the JSON key status.
 */
using Evritra.VantageService.Utilities.SerializeUtil;

namespace SmartDisplayAddin
{
    [Newtonsoft.Json.JsonObject]
    public class SmartAntennaScanOvertime : Serialization<SmartAntennaScanOvertime>
    {
        [Newtonsoft.Json.JsonProperty("status")]
        public int Status { get; set; }
    }

}
