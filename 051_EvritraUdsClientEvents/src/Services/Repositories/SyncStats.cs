/*
 * Counters for one endpoint's sync run, kept as plain settable properties. They can be rendered
 * either as a one-line log string or as JSON through JsonTools. Nothing here keeps the counts
 * consistent with each other: they hold whatever callers assign, and each integer starts at zero.
 */
using System.Text.Json.Serialization;
using Evritra.Uds.ClientEvents.Utilities;

namespace Evritra.Uds.ClientEvents.Services.Repositories;

/// <summary>
/// Represents the statistics related to synchronizing events for an endpoint.
/// </summary>
public class SyncStats
{
    public string EndpointId { get; set; }
    public string AggregationType { get; set; }
    public int OriginalQuantity { get; set; }
    public int BundleQuantity { get; set; }
    public int InvalidQuantity { get; set; }
    public int TotalQuantity { get; set; }
    public int FilteredOutQuantity { get; set; }
    public int SuccessQuantity { get; set; }
    public int FailQuantity { get; set; }
    public int FirstSyncedItem { get; set; }

    public string GetSafeDescription()
    {
        // Fields appear in a different order from their declarations, with BundleQuantity after
        // FilteredOutQuantity, and the string ends with a comma and a space.
        return $"EndpointId: {EndpointId}, " +
               $"Aggregation-Type: {AggregationType}, " +
               $"Original-Quantity: {OriginalQuantity}, " +
               $"Invalid-Quantity: {InvalidQuantity}, " +
               $"Filtered-Out-Quantity: {FilteredOutQuantity}, " +
               $"Bundle-Quantity: {BundleQuantity}, " +
               $"Total-Quantity: {TotalQuantity}, " +
               $"Success-Quantity: {SuccessQuantity}, " +
               $"Fail-Quantity: {FailQuantity}, " +
               $"First-Synced-Item: {FirstSyncedItem}, ";
    }

    public string GetSafePrettyJson()
    {
        return JsonTools.Serialize(this, true);
    }

}
