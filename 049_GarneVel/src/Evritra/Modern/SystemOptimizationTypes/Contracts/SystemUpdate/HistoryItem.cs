namespace Evritra.Modern.SystemOptimizationTypes.Contracts.SystemUpdate
{
    /// <summary>
    /// One installed update: its package id and "Success", "InstallFailed", "Canceled" or "DownloadFailed".
    /// </summary>
    public class HistoryItem
    {
        public string packageID { get; set; }
        public string installationStatus { get; set; }
    }
}
