/*
 * A mutable settings holder for a scan log, with two boolean switches, a scan date kept as text,
 * and a log count.
 */
namespace NormeVik.Engine.Services
{
    public class ScanLogConfig
    {
        public bool ShouldShowRecoverBadSectorsInfo { get; set; }
        public bool ShouldGetBatteryCapacityInfo { get; set; }
        public string ScanDate { get; set; }
        public int NumberOfLogs { get; set; }
    }
}
