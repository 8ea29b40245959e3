/*
 * Describes one duplicate file as a JSON object with camel-case keys set by Newtonsoft attributes.
 * It is the element type of the paged duplicate-file result and of each scan category's file list.
 */
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.DuplicateFileFinder
{
    /// <summary>
    /// 重复文件项
    /// </summary>
    public class DuplicateFileItem
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("filePath")]
        public string FilePath { get; set; }

        [JsonProperty("fileType")]
        public string FileType { get; set; }

        [JsonProperty("fileExtension")]
        public string FileExtension { get; set; }

        [JsonProperty("size")]
        public double Size { get; set; }

        [JsonProperty("operatedState")]
        public string OperatedState { get; set; }
    }
}
