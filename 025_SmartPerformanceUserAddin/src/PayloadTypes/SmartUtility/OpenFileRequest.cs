/*
 * Pairs a request that names one file to open with a result reporting success and an optional
 * message.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class OpenFileRequest : Serialization<OpenFileRequest>
    {
        [JsonProperty("file")]
        public string File { get; set; }
    }

    public class OpenFileResult : Serialization<OpenFileResult>
    {
        /// <summary>
        /// Default arguments make new OpenFileResult() a success with a null description; pass
        /// false and a message to report failure.
        /// </summary>
        public OpenFileResult(bool result = true, string msg = null)
        {
            Result = result;
            ResultDescription = msg;
        }

        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }
    }
}
