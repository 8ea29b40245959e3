/*
 * Returns one page of files of a type together with paging counters. Unlike the duplicate-file and
 * large-file page results, it has no computed total size, and each item carries a full name beside
 * the name and path.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class GetFilesResult : Serialization<GetFilesResult>
    {
        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("pageSize")]
        public int PageSize { get; set; } = 0;

        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; } = 0;

        /// <summary>
        /// TotalCount and TotalPages are plain stored values set by whoever builds the result.
        /// Nothing here derives them from FileItems, so they match the list only if they are filled
        /// consistently.
        /// </summary>
        [JsonProperty("totalCount")]
        public int TotalCount { get; set; } = 0;

        [JsonProperty("totalPages")]
        public int TotalPages { get; set; } = 0;

        [JsonProperty("fileItems")]
        public List<FileItem> FileItems { get; set; }
    }

    public class FileItem
    {
        /// <summary>
        /// 文件名称
        /// </summary>
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// 文件路径 
        /// </summary>
        [JsonProperty("filePath")]
        public string FilePath { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        [JsonProperty("fileType")]
        public string FileType { get; set; }
        /// <summary>
        /// 文件全称
        /// </summary>
        [JsonProperty("fullName")]
        public string FullName { get; set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        [JsonProperty("size")]
        public double Size { get; set; }
    }
}
