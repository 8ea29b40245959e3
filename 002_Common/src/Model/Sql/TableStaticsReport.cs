namespace Common.Model.Sql
{
    /// <summary>
    /// Counts of one event table; -1 stands for a count that could not be read.
    /// </summary>
    public class TableStaticsReport
    {
        public int SentRows { get; set; }

        public int UnSentRows { get; set; }

        public int ErrorRows { get; set; }

        public int OutdatedRows { get; set; }
    }
}
