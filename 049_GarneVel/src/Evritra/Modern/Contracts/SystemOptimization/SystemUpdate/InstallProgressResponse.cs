using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Intermediate answer while installing.
    /// </summary>
    public class InstallProgressResponse : Serialization<InstallProgressResponse>
    {
        public string PackageID { get; set; }
        public string DownloadNumber { get; set; }
        public string TotalNumber { get; set; }
        public PackageItem[] UpdateTaskList { get; set; }
    }
}
