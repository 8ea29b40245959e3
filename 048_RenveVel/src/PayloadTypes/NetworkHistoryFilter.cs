/*
 * Plain holder for the history query options that WiFiSecurityHistoryRequest writes to and reads
 * from its setting list.
 */
namespace RenveVel.PayloadTypes
{
    public sealed class NetworkHistoryFilter
    {
        public PeriodType PeriodType { get; set; }
        public uint PeriodNumber { get; set; }
        public bool RemoveDuplicate { get; set; }
        public bool OnlyIncludeAssessed { get; set; }
    }
}
