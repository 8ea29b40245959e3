using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Utilities;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evritra.Uds.ClientEvents.Services.Endpoints;

/// <summary>
/// Sizes are measured as UTF-16 byte counts of the serialized JSON, so each character counts as two
/// bytes whatever the wire encoding.
/// </summary>
internal static class UdsBundleTransformer
{
    /// <summary>
    /// Padded Upper bound for the bundle post Size.
    /// This is done to account for extra characters beyond what the json serializer has been calculated to be.
    /// </summary>
    public static readonly int PaddedMaxBundleSizeBytes = (int)Math.Ceiling(0.8m * Constants.MaxUdsPostSizeInBytes);

    public static int GetSizeOfBundlesInBytes(IEnumerable<UdsBundle> bundles)
    {
        var json = JsonTools.Serialize(bundles);
        return Encoding.Unicode.GetByteCount(json);
    }

    public static int GetSizeOfBundleInBytes(UdsBundle bundle)
    {
        var json = JsonTools.Serialize(bundle);
        return Encoding.Unicode.GetByteCount(json);
    }

    public static int GetSizeOfContextInBytes(Context context)
    {
        var json = JsonTools.Serialize(context);
        return Encoding.Unicode.GetByteCount(json);
    }

    public static int GetSizeOfEventInBytes(UdsEvent item)
    {
        var json = JsonTools.Serialize(item);
        return Encoding.Unicode.GetByteCount(json);
    }


    /// <summary>
    /// Split a set of bundles until each bundle is less than the max allowed post size.
    /// </summary>
    /// <param name="bundles"></param>
    /// <returns></returns>
    public static IEnumerable<IEnumerable<UdsBundle>> SplitBundlesUntilCorrectSize(IEnumerable<UdsBundle> bundles, ILogger _logger)
    {
        // Measures the whole set first so the common case skips per-bundle serialization entirely.
        var size = GetSizeOfBundlesInBytes(bundles);
        if (size <= PaddedMaxBundleSizeBytes)
        {
            // No need to chop them up.
            return new List<IEnumerable<UdsBundle>>() { bundles };
        }

        List<IEnumerable<UdsBundle>> sizedBundleBatches = new List<IEnumerable<UdsBundle>>();
        List<UdsBundle> currentBatch = new List<UdsBundle>();
        int currentBatchSizeBytes = 0;

        // Greedy packing: when the next item would push the batch over the padded limit, the
        // current batch is closed and a new one started, so batch order follows input order.
        var addItemToCurrentBatch = new Action<UdsBundle, int>((itemToAdd, itemToAddSize) =>
        {
            // An empty batch is never closed here, so an item that alone exceeds the limit
            // starts its own batch.
            if (currentBatch.Count > 0 && currentBatchSizeBytes + itemToAddSize > PaddedMaxBundleSizeBytes)
            {
                sizedBundleBatches.Add(currentBatch);
                currentBatch = new List<UdsBundle>();
                currentBatchSizeBytes = 0;
            }
            currentBatch.Add(itemToAdd);
            currentBatchSizeBytes += itemToAddSize;
        });

        // Count() and ElementAt() re-enumerate the sequence each pass, so a lazy input (such as a
        // Select projection) is re-evaluated and its items re-created every iteration.
        for (int i = 0; i < bundles.Count(); i++)
        {
            var bundle = bundles.ElementAt(i);
            var bundleSize = GetSizeOfBundleInBytes(bundle);
            // A bundle larger than the limit on its own cannot share a batch without overflowing,
            // so it is first broken into pieces that each carry its context.
            if (bundleSize > PaddedMaxBundleSizeBytes)
            {
                // single bundle is too big.
                var smallerBundles = SplitSingleBundleIntoMultiple(bundle, _logger);

                foreach (var smallerBundle in smallerBundles)
                {
                    var smallerBundleSize = GetSizeOfBundleInBytes(smallerBundle);

                    // add the split up bundle to the current batch, which is the one we are currently working on and adding to.
                    addItemToCurrentBatch(smallerBundle, smallerBundleSize);
                }
            }
            else
            {
                addItemToCurrentBatch(bundle, bundleSize);
            }

            // when we are done, add the leftovers that are not completely filling up a batch and passing the limit.
            if (i == bundles.Count() - 1)
            {
                sizedBundleBatches.Add(currentBatch);
            }

        }
        // Sanity check that splitting neither dropped nor duplicated events; a mismatch is only
        // logged, never thrown.
        var originalBundleArr = bundles.Sum(x => x.Events.Count());
        var newBundlesArr = sizedBundleBatches.Sum(x => x.Sum(y => y.Events.Count()));

        if (originalBundleArr != newBundlesArr)
        {
            _logger.LogError($"When splitting bundles, the number of events changed. This is not expected. Original: {originalBundleArr}, New:{newBundlesArr}");
        }

        else
        {
            _logger.LogInformation($"Split original bundles {bundles.Count()} (Size:{size} bytes) into {sizedBundleBatches.Count()} bundles with {newBundlesArr} events.");
        }

        return sizedBundleBatches;
    }

    /// <summary>
    /// Split a single bundle that is too large into a set of smaller bundles under the Post size limit 
    /// </summary>
    public static IEnumerable<UdsBundle> SplitSingleBundleIntoMultiple(UdsBundle bundle, ILogger _logger)
    {
        // calculate the size of the whole  including context
        var bundleStringSizeBytes = GetSizeOfBundleInBytes(bundle);

        if (bundleStringSizeBytes <= PaddedMaxBundleSizeBytes)
        {
            // The given bundle is not too big, return it as it is.
            return new List<UdsBundle>() { bundle };
        }

        // list to store the results to be returned
        List<UdsBundle> sizedBundleBatches = new List<UdsBundle>();

        // calculate how much space must be left over for the context. Add that to the size of each batch to ensure it can fit.
        var contextSize = GetSizeOfContextInBytes(bundle.Context);
        // Every piece repeats the full context, so each piece's budget starts at the context size.
        // Example: limit 800, context 100, events of 300 each gives two events per piece
        // (100+300+300=700; a third would reach 1000).
        var sizeOfContext = contextSize;

        // this will be the current max size. It is initialized with the context size. 
        // Add event info to it until it is full, then start a new one
        var currentBatchSize = sizeOfContext;

        List<UdsEvent> currentEventList = new List<UdsEvent>();

        // An event larger than the remaining budget still goes alone into its own piece, so a
        // single oversized event can produce a piece above the limit.
        for (int i = 0; i < bundle.Events.Count(); i++)
        {
            var evt = bundle.Events.ElementAt(i);
            var eventSizebytes = GetSizeOfEventInBytes(evt);

            // A piece is only closed when it already holds at least one event.
            if (currentEventList.Count > 0 && currentBatchSize + eventSizebytes > PaddedMaxBundleSizeBytes)
            {
                // adding this event would exceed the max. Finish the bundle and start a new one.
                sizedBundleBatches.Add(new UdsBundle()
                {
                    Context = bundle.Context,
                    Events = currentEventList
                });

                // start a new orphan
                currentEventList = new List<UdsEvent>();
                currentBatchSize = sizeOfContext;
            }

            currentEventList.Add(evt);
            currentBatchSize += eventSizebytes;

            // when we are done, add the leftovers that are not completely filling up a batch and passing the limit.
            if (i == bundle.Events.Count() - 1)
            {
                sizedBundleBatches.Add(new UdsBundle()
                {
                    Context = bundle.Context,
                    Events = currentEventList
                });
            }
        }

        _logger.LogDebug($"Split single bundle into {sizedBundleBatches.Count()} smaller bundles. Original Size: {bundleStringSizeBytes}. Original Events: {bundle.Events?.Count()} Total Events: {sizedBundleBatches.Sum(x => x.Events?.Count())}");

        return sizedBundleBatches;
    }

}
