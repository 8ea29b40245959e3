/*
 * Returns one page of large files with paging counters and a size total computed from that page.
 * Each item gives a file's name, path, extension, size and an operation-state string.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace SmartPerformanceUserAddin.PayloadTypes.LargeFileFinder
{
    /// <summary>
    /// 获取大文件列表响应
    /// </summary>
    public class LffGetFilesResponse : Serialization<LffGetFilesResponse>
    {
        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("pageSize")]
        public int PageSize { get; set; } = 0;

        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; } = 0;

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; } = 0;

        [JsonProperty("totalPages")]
        public int TotalPages { get; set; } = 0;

        /// <summary>
        /// Read-only: Newtonsoft writes it but cannot set it from JSON, and it totals only the
        /// current page. Three items of 10, 20 and 30 yield 60 whatever TotalCount says, and a null
        /// FileItems yields 0.
        /// </summary>
        [JsonProperty("totalSize")]
        public double TotalSize { get => FileItems?.Sum(item => item.Size) ?? 0; }

        [JsonProperty("fileItems")]
        public List<LargeFileItem> FileItems { get; set; }
    }

    /// <summary>
    /// 大文件项
    /// </summary>
    public class LargeFileItem
    {
        /// <summary>
        /// Same shape as the duplicate-file item, without the file type field.
        /// </summary>
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("filePath")]
        public string FilePath { get; set; }

        [JsonProperty("fileExtension")]
        public string FileExtension { get; set; }

        [JsonProperty("size")]
        public double Size { get; set; }

        [JsonProperty("operatedState")]
        public string OperatedState { get; set; }
    }
}
