/*
 * Pairs a request that names one file for opening its location with the result that answers it.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class OpenFileLocationRequest : Serialization<OpenFileLocationRequest>
    {
        [JsonProperty("file")]
        public string File { get; set; }
    }

    public class OpenFileLocationResult : Serialization<OpenFileLocationResult>
    {
        /// <summary>
        /// Both parameters are optional, so new OpenFileLocationResult() means success with no
        /// description. A failure is built as new OpenFileLocationResult(false, message).
        /// </summary>
        public OpenFileLocationResult(bool result = true, string msg = null)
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
