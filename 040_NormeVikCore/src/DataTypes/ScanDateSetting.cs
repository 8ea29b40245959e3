/*
 * Pairs a date kept as raw, unparsed text with an isValidScan flag.
 */
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class ScanDateSetting
    {
        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("isValidScan")]
        public bool IsValidScan { get; set; }
    }
}
