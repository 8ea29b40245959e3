/*
 * Starts a large-file scan described by a folder type, an array of folders and an integer size
 * setting, serialized under the keys folderType, folders and size.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.LargeFileFinder
{
    /// <summary>
    /// 启动扫描请求
    /// </summary>
    public class LffScanRequest:Serialization<LffScanRequest>
    {
        [JsonProperty("folderType")]
        public string FolderType { get; set; }

        [JsonProperty("folders")]
        public string[] Folders { get; set; }

        /// <summary>
        /// 指定扫描大小
        /// </summary>
        [JsonProperty("size")]
        public int Size { get; set; }
    }
}
