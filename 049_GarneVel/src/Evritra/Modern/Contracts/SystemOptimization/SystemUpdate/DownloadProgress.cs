using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Download progress inside a status answer.
    /// </summary>
    public class DownloadProgress
    {
        public string DownloadedSize { get; set; }
        public string TotalSize { get; set; }
        public string ProgressinPercentage { get; set; }
        public string PendingDownloadPackagesNumber { get; set; }
    }
}
