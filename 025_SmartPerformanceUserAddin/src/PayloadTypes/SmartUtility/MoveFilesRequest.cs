/*
 * Lists the files to move and the one target folder they all go to, under the keys files and
 * targetFolder.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class MoveFilesRequest:Serialization<MoveFilesRequest>
    {
        [JsonProperty("files")]
        public string[] Files { get; set; }

        [JsonProperty("targetFolder")]
        public string TargetFolder { get; set; }
    }
}
