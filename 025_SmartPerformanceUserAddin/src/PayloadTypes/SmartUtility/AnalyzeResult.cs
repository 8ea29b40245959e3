/*
 * Reports the outcome of a storage analysis: a result code and description, the size of each
 * category, and a scanned-info block holding folders, categories and size.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public class AnalyzeResult : Serialization<AnalyzeResult>
    {
        [JsonProperty("resultCode")]
        public string ResultCode { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("categoryInfos")]
        public List<CategoryItemInfo> CategoryInfos { get; set; }

        [JsonProperty("scannedInfo")]
        public ScannedInfo ScannedInfo { get; set; }
    }

    /// <summary>
    /// One category name paired with its size, stored as a double.
    /// </summary>
    public class CategoryItemInfo
    {
        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("size")]
        public double Size { get; set; }
    }
}
