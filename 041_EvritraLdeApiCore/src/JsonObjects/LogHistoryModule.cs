/*
 * Groups the diagnostics run for one module in an iteration, under the module's name and a summary
 * result string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.JsonObjects
{
    [JsonObject]
    public class LogHistoryModule
    {
        [JsonProperty("diagnostics")]
        public List<LogHistoryDiagnostic> Diagnostics { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("summary_result")]
        public string SummaryResult { get; set; }
    }
}
