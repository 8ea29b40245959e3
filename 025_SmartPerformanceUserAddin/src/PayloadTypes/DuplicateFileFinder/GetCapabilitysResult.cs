/*
 * Carries the answer to a capability query: a success flag, a description and the category names
 * as plain strings. A separate type pairs a category name with a boolean status.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SmartPerformanceUserAddin.PayloadTypes.DuplicateFileFinder
{
    /// <summary>
    /// 获取功能支持响应
    /// </summary>
    public class GetCapabilitysResult : Serialization<GetCapabilitysResult>
    {
        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("categories")]
        public List<string> Categories { get; set; }
    }

    /// <summary>
    /// 文件类型能力项
    /// </summary>
    public class Category
    {
        /// <summary>
        /// The C# name differs from the JSON key, so the serialized key stays "category" while code
        /// uses CategoryName.
        /// </summary>
        [JsonProperty("category")]
        public string CategoryName { get; set; }

        [JsonProperty("status")]
        public bool Status { get; set; }
    }
}
