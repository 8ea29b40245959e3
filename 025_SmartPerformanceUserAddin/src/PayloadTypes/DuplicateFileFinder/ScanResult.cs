/*
 * Reports the outcome of a duplicate-file scan: a result code and description, per-category size
 * totals, the scanned location with its disk label, and the category names. Each category summary
 * can hold its file list in memory, but that list never reaches the JSON.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SmartPerformanceUserAddin.PayloadTypes.DuplicateFileFinder
{
    /// <summary>
    /// 启动扫描响应
    /// </summary>
    public class ScanResult : Serialization<ScanResult>
    {
        [JsonProperty("resultCode")]
        public string ResultCode { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("categoryInfos")]
        public List<CategoryInfo> CategoryInfos { get; set; }

        [JsonProperty("scannedLocation")]
        public string ScannedLocation { get; set; }

        [JsonProperty("diskLabel")]
        public string DiskLabel { get; set; }

        [JsonProperty("categories")]
        public List<string> Categories { get; set; }
    }

    /// <summary>
    /// 分类汇总信息
    /// </summary>
    public class CategoryInfo
    {
        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("totalSize")]
        public double TotalSize { get; set; }

        /// <summary>
        /// JsonIgnore skips this list both when writing and when reading, so it stays null after
        /// deserialization and must be filled in code.
        /// </summary>
        [JsonIgnore]
        public List<DuplicateFileItem> FileList { get; set; }
    }
}
