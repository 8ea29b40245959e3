namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// The result of one package of a download-and-install request.
    /// </summary>
    public class ResultItem
    {
        public string PackageID { get; set; }
        public string actionResult { get; set; }
        public string InstallDate { get; set; }
    }
}
