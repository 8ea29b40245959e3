namespace Common.Model.Sql
{
    /// <summary>
    /// One row of an event table as read back for upload; the times are the texts stored in the
    /// table, not parsed.
    /// </summary>
    public class MetricDataRecord
    {
        public long Id { get; set; }

        public string UserId { get; set; }

        public string UserLId { get; set; }

        public string AppKey { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        public string EventName { get; set; }

        public string EventDate { get; set; }

        public string EventData { get; set; }

        public int FailCount { get; set; }

        public string CreateTime { get; set; }

        public string Extension { get; set; }
    }
}
