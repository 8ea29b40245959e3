namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of Do-DownloadAndInstallUpdates.
    /// </summary>
    public class DownloadAndInstallResponse
    {
        public string Status { get; set; }
        public bool RebootNeeded { get; set; }
        public ResultItem[] UpdateResultItem { get; set; }
        public UpdateInformation[] CurrentSystemStatus { get; set; }
    }
}
