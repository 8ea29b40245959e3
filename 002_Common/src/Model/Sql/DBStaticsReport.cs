namespace Common.Model.Sql
{
    /// <summary>
    /// The counts of the three event tables of the telemetry database.
    /// </summary>
    public class DBStaticsReport
    {
        public TableStaticsReport NormalEventTable { get; set; }

        public TableStaticsReport EnforcedEventTable { get; set; }

        public TableStaticsReport EnforcedFullPackageEventTable { get; set; }
    }
}
