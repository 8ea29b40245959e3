/*
 * Returns one page of duplicate files with paging counters, and computes the total size from the
 * items on that page instead of storing it.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace SmartPerformanceUserAddin.PayloadTypes.DuplicateFileFinder
{
    /// <summary>
    /// 查询重复文件响应
    /// </summary>
    public class GetDuplicateFilesResult : Serialization<GetDuplicateFilesResult>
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
        /// Get-only, so Newtonsoft writes it out but cannot set it when reading JSON. It sums only
        /// this page's items: sizes 1.5 and 2.5 give 4, and a null list gives 0.
        /// </summary>
        [JsonProperty("totalSize")]
        public double TotalSize { get => FileItems?.Sum(item => item.Size) ?? 0; }

        [JsonProperty("fileItems")]
        public List<DuplicateFileItem> FileItems { get; set; }
    }
}
