/*
 * Carries the outcome of a diagnose-and-fix run: an overall result plus per-step entries,
 * serialized as JSON.
 */
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace SmartDisplayAddin
{
    [Newtonsoft.Json.JsonObject]
    public class DiagnoseAndFixResponse : Serialization<DiagnoseAndFixResponse>
    {
        /// <summary>
        /// JsonIgnore keeps this busy flag out of the JSON payload.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsWorking = false;

        [Newtonsoft.Json.JsonProperty("result")]
        public bool Result { get; set; }
        [Newtonsoft.Json.JsonProperty("steps")]
        public List<StepResult> Steps { get; set; } = new List<StepResult>();
    }
}
