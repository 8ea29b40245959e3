/*
 * Per-test result payload: id, progress percentage, elapsed time as a long count of milliseconds,
 * result enum, description and owning module name.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    [JsonObject]
    public class BaseTestResult : Serialization<BaseTestResult>
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("percentageComplete")]
        public int PercentageComplete { get; set; }

        /// <summary>
        /// The JSON key is spelled ellappsedMilliseconds, and readers must use that exact spelling.
        /// </summary>
        [JsonProperty("ellappsedMilliseconds")]
        public long EllappsedMilliseconds { get; set; }

        [JsonProperty("result")]
        public TestResultType Result { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("moduleName")]
        public string ModuleName { get; set; }
    }
}
