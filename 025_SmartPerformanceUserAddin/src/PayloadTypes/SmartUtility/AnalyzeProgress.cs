/*
 * Carries a single integer analysis percentage, which is zero until set.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class AnalyzeProgress:Serialization<AnalyzeProgress>
    {
        [JsonProperty("percentage")]
        public int Percentage { get; set; } = 0;
    }
}
