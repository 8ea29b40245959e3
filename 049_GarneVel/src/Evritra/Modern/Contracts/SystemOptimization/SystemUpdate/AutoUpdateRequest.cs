namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Request of an automatic update: which package types, reboot types and package ids to take.
    /// </summary>
    public class AutoUpdateRequest
    {
        public int[] PackageType { get; set; }
        public int[] RebootType { get; set; }
        public string[] Include { get; set; }
        public string[] Exclude { get; set; }
        public bool? AllowDefer { get; set; }
    }
}
