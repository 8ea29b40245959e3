using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Payload of GetLastScanDate; null when no scan was stored.
    /// </summary>
    [JsonObject]
    public class LastScanDateResponse : Serialization<LastScanDateResponse>
    {
        [JsonProperty("lastScanStartTime")]
        public string LastScanStartTime { get; set; }
    }
}
