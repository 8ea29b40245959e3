namespace Common.Model.Sql
{
    /// <summary>
    /// Row counts of one table split by whether the row was already sent.
    /// </summary>
    public class TableDataRowsReport
    {
        public int SentRows { get; set; }

        public int UnSentRows { get; set; }
    }
}
