namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of Do-DownloadAndInstallUpdates.
    /// </summary>
    public class DownloadAndInstallRequest
    {
        public UpdateItem[] UpdateItem { get; set; }
        public string[] UpdateList { get; set; }
        public string SubsetType { get; set; }
    }
}
