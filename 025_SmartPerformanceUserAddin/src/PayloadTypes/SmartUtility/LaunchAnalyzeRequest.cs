/*
 * Starts an analysis over a folder type and an array of folders, using the same two keys as the
 * large-file scan request.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class LaunchAnalyzeRequest : Serialization<LaunchAnalyzeRequest>
    {
        [JsonProperty("folderType")]
        public string FolderType { get; set; }

        [JsonProperty("folders")]
        public string[] Folders { get; set; }
    }
}
