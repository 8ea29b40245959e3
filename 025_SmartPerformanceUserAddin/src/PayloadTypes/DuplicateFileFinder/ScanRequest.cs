/*
 * Starts a duplicate-file scan of one folder limited to the named categories, serialized under the
 * keys folder and categories.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SmartPerformanceUserAddin.PayloadTypes.DuplicateFileFinder
{
    /// <summary>
    /// 启动扫描请求
    /// </summary>
    public class ScanRequest : Serialization<ScanRequest>
    {
        [JsonProperty("folder")]
        public string Folder { get; set; }

        [JsonProperty("categories")]
        public List<string> Categories { get; set; }
    }
}
