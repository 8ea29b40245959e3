/*
 * Reports a finished deletion: an overall result string, total, success and failure counts, and
 * one entry per file with its own outcome.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class DeleteFilesResult : Serialization<DeleteFilesResult>
    {
        /// <summary>
        /// Written under the key "Result" with a capital R, unlike the camel-case keys around it.
        /// </summary>
        [JsonProperty("Result")]
        public string Result { get; set; }

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; } = 0;

        [JsonProperty("successCount")]
        public int SuccessCount { get; set; } = 0;

        [JsonProperty("failCount")]
        public int FailCount { get; set; } = 0;

        [JsonProperty("resultList")]
        public List<DeleteSingleFileResult> ResultList { get; set; }
    }

    public class DeleteSingleFileResult
    {
        [JsonProperty("file")]
        public string File { get; set; }

        /// <summary>
        /// A per-file entry starts as a success through the initializer. DefaultValue(true)
        /// declares the same default to Newtonsoft's default-value handling.
        /// </summary>
        [JsonProperty("result")]
        [DefaultValue(true)]
        public bool Result { get; set; } = true;

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }
    }
}
