namespace Rendavan.UpdateHistory
{
    /// <summary>
    /// One entry of the update history: the update and the status it last reached.
    /// </summary>
    public class DetailedUpdateHistory
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public string Status { get; set; }
        public string ErrorCode { get; set; }
        public string Date { get; set; }
        public long InstallDate { get; set; }
        public string Crc { get; set; }
        public string HardwareId { get; set; }
        public string PackageName { get; set; }
        public string PackageDesc { get; set; }
        public string PackageSize { get; set; }
        public string PackageReleaseDate { get; set; }
        public string RebootType { get; set; }
    }
}
