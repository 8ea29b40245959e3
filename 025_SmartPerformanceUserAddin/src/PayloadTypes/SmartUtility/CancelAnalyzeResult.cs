/*
 * Answers a cancel-analysis call with a description; unlike most results here, Result is a string
 * rather than a boolean.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class CancelAnalyzeResult : Serialization<CancelAnalyzeResult>
    {
        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }
    }
}
