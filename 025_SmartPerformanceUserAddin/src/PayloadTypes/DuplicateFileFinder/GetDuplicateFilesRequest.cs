/*
 * Asks for one page of duplicate files in a category, optionally narrowed by a filter string; page
 * number and page size are zero when the caller leaves them unset.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.DuplicateFileFinder
{
    /// <summary>
    /// 分页查询重复文件请求
    /// </summary>
    public class GetDuplicateFilesRequest : Serialization<GetDuplicateFilesRequest>
    {
        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("filterBy")]
        public string FilterBy { get; set; }

        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; } = 0;

        [JsonProperty("pageSize")]
        public int PageSize { get; set; } = 0;
    }
}
