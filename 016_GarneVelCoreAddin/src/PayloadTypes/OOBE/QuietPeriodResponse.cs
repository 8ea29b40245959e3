/*
 * Response payload for the quiet-period calculation: one boolean, serialized as "isQuietPeriod"
 * through the shared Serialization base.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.CoreAddin.PayloadTypes.OOBE
{
    public class QuietPeriodResponse : Serialization<QuietPeriodResponse>
    {
        [JsonProperty("isQuietPeriod")] public bool IsQuietPeriod { get; set; }
    }
}
