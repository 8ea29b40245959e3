namespace Evritra.Modern.SystemOptimizationTypes.Contracts.SystemUpdate
{
    /// <summary>
    /// Request of Insert-HistoryItems: results of updates installed by another client.
    /// </summary>
    public class InsertHistoryItemsRequest
    {
        public HistoryItem[] HistoryItems { get; set; }
    }
}
