namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// One package of a download-and-install request and what to do with it.
    /// </summary>
    public class UpdateItem
    {
        public string PackageID { get; set; }
        public string action { get; set; }
    }
}
