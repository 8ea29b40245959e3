/*
 * Scan progress payload: percentageComplete and currentLoop are plain integers written as JSON
 * numbers, and nothing here limits them to a range such as 0 to 100.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class BaseScanResponse : Serialization<BaseScanResponse>
    {
        /// <summary>
        /// Response percentage complete.
        /// </summary>
        [JsonProperty("percentageComplete")]
        public int PercentageComplete { get; set; }

        [JsonProperty("currentLoop")]
        public int CurrentLoop { get; set; }
    }
}
