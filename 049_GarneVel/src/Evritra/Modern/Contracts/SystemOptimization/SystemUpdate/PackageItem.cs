using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// One package of the update task list with its state.
    /// </summary>
    public class PackageItem
    {
        public string PackageItemIndex { get; set; }
        public string PackageID { get; set; }
        public string PackageState { get; set; }
        public string PackageName { get; set; }
        public string PackageDisplayName { get; set; }
        public string PackageVersion { get; set; }
        public string DiskSpaceRequired { get; set; }
        public string PackageVendor { get; set; }
        public string InstallDate { get; set; }
        public string ReadmeUrl { get; set; }
        public string PackageType { get; set; }
        public string PackageSeverity { get; set; }
        public string PackageRebootType { get; set; }
        public string PackageReleaseDate { get; set; }
        public string Type { get; set; }
        public string PackageSize { get; set; }
    }
}
