/*
 * Asks for one page of files of a given file type; page number and page size are zero when the
 * caller omits them.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class GetFilesRequest : Serialization<GetFilesRequest>
    {
        [JsonProperty("fileType")]
        public string FileType { get; set; }

        [JsonProperty("pageNumber")]
        public int PageNumber { get; set; } = 0;

        [JsonProperty("pageSize")]
        public int PageSize { get; set; } = 0;
    }
}
