namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Answer of GetDockInfo: the attached dock, empty when none is found.
    /// </summary>
    public class DockInfoResponse
    {
        public string ProductName { get; set; }
        public string MachineType { get; set; }
        public string FirmwareVersion { get; set; }
    }
}
