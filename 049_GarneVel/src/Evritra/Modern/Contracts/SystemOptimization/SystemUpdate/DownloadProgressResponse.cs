using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Intermediate answer while downloading.
    /// </summary>
    public class DownloadProgressResponse : Serialization<DownloadProgressResponse>
    {
        public string DownloadSize { get; set; }
        public string TotalSize { get; set; }
        public string TotalNumber { get; set; }
        public PackageItem[] UpdateTaskList { get; set; }
    }
}
