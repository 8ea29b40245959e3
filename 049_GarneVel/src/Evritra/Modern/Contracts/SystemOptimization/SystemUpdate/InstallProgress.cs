using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Install progress inside a status answer.
    /// </summary>
    public class InstallProgress
    {
        public string CurrentlyInstallPackageID { get; set; }
        public string InstalledpackagesNumber { get; set; }
        public string PendingInstallPackagesNumber { get; set; }
        public string ProgressinPercentage { get; set; }
    }
}
