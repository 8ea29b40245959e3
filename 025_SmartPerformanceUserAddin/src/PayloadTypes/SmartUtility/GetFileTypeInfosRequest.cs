/*
 * Asks for the file-type breakdown of one category, sent under the JSON key category.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class GetFileTypeInfosRequest : Serialization<GetFileTypeInfosRequest>
    {
        [JsonProperty("category")]
        public string Category { get; set; }
    }
}
