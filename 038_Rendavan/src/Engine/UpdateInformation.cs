namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// One update of a check-for-updates result, as the add-in fills it from an Update.
    /// </summary>
    public class UpdateInformation
    {
        public UpdateInformation()
        {
        }

        /// <summary>
        /// An update as WMI reports it, with its download size.
        /// </summary>
        public UpdateInformation(Rendavan.UpdateHistory.UpdateDefinedInWMI update, string packageSize, string installedDate)
        {
            PackageID = update.PackageId;
            PackageName = update.Title;
            PackageVersion = update.Version;
            PackageType = update.PackageType;
            Category = update.PackageCategory;
            PackageRebootType = update.RebootType;
            PackageSeverity = update.Severity;
            PackageVendor = update.Vendor;
            PackageSize = packageSize;
            InstalledDate = installedDate;
        }

        public string PackageID { get; set; }
        public string CoreqPackageID { get; set; }
        public string PackageName { get; set; }
        public string PackageDesc { get; set; }
        public string PackageVersion { get; set; }
        public string CurrentInstalledVersion { get; set; }
        public string Crc { get; set; }
        public string PackageDescPath { get; set; }
        public string Category { get; set; }
        public string PackageReleaseDate { get; set; }
        public string PackageVendor { get; set; }
        public string PackageType { get; set; }
        public string PackageSeverity { get; set; }
        public string PackageRebootType { get; set; }
        public string PackageSize { get; set; }
        public string DiskSpaceRequired { get; set; }
        public string PackageTips { get; set; }
        public string ReadmeUrl { get; set; }
        public string LicenseUrl { get; set; }
        public string InstalledDate { get; set; }
    }
}
