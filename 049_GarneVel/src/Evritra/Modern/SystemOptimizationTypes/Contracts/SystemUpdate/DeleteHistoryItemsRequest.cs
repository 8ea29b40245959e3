namespace Evritra.Modern.SystemOptimizationTypes.Contracts.SystemUpdate
{
    /// <summary>
    /// Request of Delete-HistoryItems: the ids of the history records to delete.
    /// </summary>
    public class DeleteHistoryItemsRequest
    {
        public string[] HistoryItems { get; set; }
    }
}
