/*
 * Reports the outcome of starting a large-file scan as a result code and description. It reuses
 * the ScannedInfo type from the SmartUtility payloads to carry the scanned folders, categories and
 * size.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;

namespace SmartPerformanceUserAddin.PayloadTypes.LargeFileFinder
{
    /// <summary>
    /// 启动扫描响应
    /// </summary>
    public class LffScanResult : Serialization<LffScanResult>
    {
        [JsonProperty("resultCode")]
        public string ResultCode { get; set; }

        [JsonProperty("resultDescription")]
        public string ResultDescription { get; set; }

        [JsonProperty("scannedInfo")]
        public ScannedInfo ScannedInfo { get; set; }
    }
}
