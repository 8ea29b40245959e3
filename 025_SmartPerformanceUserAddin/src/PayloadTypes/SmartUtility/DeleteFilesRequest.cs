/*
 * Lists the files to delete as a string array under the JSON key files.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class DeleteFilesRequest:Serialization<DeleteFilesRequest>
    {
        [JsonProperty("files")]
        public string[] Files { get; set; }
    }
}
