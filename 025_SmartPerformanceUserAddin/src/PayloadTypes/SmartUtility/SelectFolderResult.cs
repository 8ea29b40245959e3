/*
 * Returns a chosen folder and its disk label together with a result code and description, under
 * camel-case JSON keys.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class SelectFolderResult : Serialization<SelectFolderResult>
    {
        [JsonProperty("resultCode")]
        public string ResultCode { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("folder")]
        public string Folder { get; set; }

        [JsonProperty("diskLabel")]
        public string DiskLabel { get; set; }
    }
}
