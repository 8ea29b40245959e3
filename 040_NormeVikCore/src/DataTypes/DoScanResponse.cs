using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// Progress and final answer of Do-Scan, one scan response per module.
    /// </summary>
    [JsonObject]
    public class DoScanResponse : Serialization<DoScanResponse>
    {
        [JsonProperty("finalResultCode")]
        public string FinalResultCode { get; set; }

        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("percentageComplete")]
        public int PercentageComplete { get; set; }

        /// <summary>
        /// True once the engine started the first test.
        /// </summary>
        [JsonProperty("testExecutionStarted")]
        public bool TestExecutionStarted { get; set; }

        /// <summary>
        /// True when the user refused elevation and the results were made up as not executed.
        /// </summary>
        [JsonProperty("fakeResultSinceUacWasDenied")]
        public bool FakeResultSinceUacWasDenied { get; set; }

        [JsonProperty("responses")]
        public List<ScanResponse> Responses { get; set; } = new List<ScanResponse>();
    }
}
