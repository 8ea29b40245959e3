/*
 * Asks for one page of large-file results by page number and page size, both zero when the caller
 * does not set them.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.LargeFileFinder
{
    /// <summary>
    /// 分页查询文件请求
    /// </summary>
    public class LffGetFilesRequest : Serialization<LffGetFilesRequest>
    {
        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; } = 0;

        [JsonProperty("pageSize")]
        public int PageSize { get; set; } = 0;
    }
}
