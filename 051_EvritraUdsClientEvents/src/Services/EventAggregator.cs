using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Services.Repositories;

namespace Evritra.Uds.ClientEvents.Services
{
    /// <summary>
    /// Manages event aggregation for reducing data volume by combining similar events based on defined aggregation rules.
    /// </summary>
    /// <remarks>The EventAggregator class provides methods to aggregate event data at various levels (Action,
    /// Name, Component, Product, or None) for efficient processing, reporting, or storage. All aggregation methods are
    /// static. Use EventAggregator when you need to group and summarize large numbers of similar event
    /// records, such as telemetry events, analytics, or logs, to facilitate easier analysis or consumption by downstream
    /// systems. This class does not maintain state between calls.</remarks>
    public class EventAggregator
    {
        /// <summary>
        /// Performs aggregation of the BundledEvent based on the defined Aggregation Levels - this simply sets existing properties to keep the common bits
        /// </summary>
        /// <param name="bundledEvent"></param>
        /// <param name="aggregationLevel"></param>
        /// <returns></returns>
        public static BundledEventRecord Aggregate(BundledEventRecord bundledEvent, AggregationMethod aggregationLevel)
        {
            switch (aggregationLevel)
            {
                // Unknown, Name and any unlisted value all fall through to action-and-name
                // grouping.
                case AggregationMethod.None: return bundledEvent;
                case AggregationMethod.Product: return AggregateByProduct(bundledEvent);
                case AggregationMethod.Component: return AggregateByComponent(bundledEvent);
                case AggregationMethod.Action: return AggregateByAction(bundledEvent);
                case AggregationMethod.Unknown:
                case AggregationMethod.Name:
                default: return AggregateByActionAndName(bundledEvent);
            }
        }

        //Bundling by context: This function aggregates records based on records that contain the same context ( taken from the item )
        /// <summary>
        /// Converts and groups items with an identical context, using the context of the last item in each group
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public static IEnumerable<BundledEventRecord> BundleByContext(IEnumerable<EventRecord> items)
        {
            // Events whose context fingerprints match share one bundle, and the last event's
            // context stands for the whole group.
            return
                items.Select(x => new SortableEventRecord(x))
                .GroupBy(e => e.GetContextFingerprint())
                .Select(group =>
                    new BundledEventRecord(
                            group.Last().Context,
                            group
                        )
                );
        }

        /// <summary>
        /// This marker replaces values that no longer mean one thing once events are merged.
        /// </summary>
        public readonly static string AggregatedReplacementText = "<Aggregated>";

        private static BundledEventRecord AggregateByAction(BundledEventRecord bundle)
        {
            if (bundle.Events.Count() < 1)
            {
                return bundle;
            }

            List<SortableEventRecord> records = new List<SortableEventRecord>();
            // The day-of-year is part of the key, so equal actions on different days stay apart.
            foreach (var group in bundle.Events.Select(x => new SortableEventRecord(x)).GroupBy(x => x.FingerprintAction))
            {
                // The last event in each group carries the summary; Count, first and last times
                // and ids cover the whole group.
                var item = group.Last();
                item.Aggregation = new Aggregation()
                {
                    Method = AggregationMethod.Action,
                    Count = group.Count(),
                    FirstTime = group.First().Event.Timestamp,
                    LastTime = group.Last().Event.Timestamp,
                    FirstItemId = group.First().InternalId,
                    LastItemId = group.Last().InternalId
                };

                // Payload and name are cleared because they differ across the merged events.
                item.Event.DataJson = null;
                item.Event.Name = AggregatedReplacementText;

                records.Add(item);
            }
            return new BundledEventRecord(bundle.Context, records);
        }

        private static BundledEventRecord AggregateByActionAndName(BundledEventRecord bundle)
        {
            if (bundle.Events.Count() < 1)
            {
                return bundle;
            }

            List<SortableEventRecord> records = new List<SortableEventRecord>();
            foreach (var group in bundle.Events.Select(x => new SortableEventRecord(x)).GroupBy(x => x.FingerprintActionAndName))
            {
                var item = group.Last();
                item.Aggregation = new Aggregation()
                {
                    Method = AggregationMethod.Name,
                    Count = group.Count(),
                    FirstTime = group.First().Event.Timestamp,
                    LastTime = group.Last().Event.Timestamp,
                    FirstItemId = group.First().InternalId,
                    LastItemId = group.Last().InternalId
                };

                // Action and name are shared by the whole group, so only the payload is dropped.
                item.Event.DataJson = null;
                records.Add(item);
            }

            return new BundledEventRecord(bundle.Context, records);
        }

        private static BundledEventRecord AggregateByComponent(BundledEventRecord bundle)
        {
            return AggregateByProductOrComponent(bundle, AggregationMethod.Component);
        }

        private static BundledEventRecord AggregateByProduct(BundledEventRecord bundle)
        {
            return AggregateByProductOrComponent(bundle, AggregationMethod.Product);
        }

        private static BundledEventRecord AggregateByProductOrComponent(BundledEventRecord bundle, AggregationMethod method)
        {
            if (bundle.Events.Count() < 1)
            {
                return bundle;
            }

            if (method != AggregationMethod.Component && method != AggregationMethod.Product)
            {
                throw new InvalidOperationException($"Invalid aggregation method for this type: {method}");
            }

            // The whole bundle collapses into one record, ignoring the day fingerprint; times and
            // ids come from the bundle's order.
            var aggregation = new Aggregation()
            {
                Method = method,
                Count = bundle.Events.Count(),
                FirstTime = bundle.Events.First().Event.Timestamp,
                LastTime = bundle.Events.Last().Event.Timestamp,
                FirstItemId = bundle.Events.First().InternalId,
                LastItemId = bundle.Events.Last().InternalId
            };
            // The last event is changed in place, so the same object outside this call also sees
            // the markers.
            var item = bundle.Events.Last();

            item.Aggregation = aggregation;
            item.Event.Action = AggregatedReplacementText;
            item.Event.Name = AggregatedReplacementText;
            item.Event.DataJson = null;

            if (method == AggregationMethod.Product)
            {
                // Product level also hides the component because it spans several components.
                item.Context.Product.ComponentId = AggregatedReplacementText;
                item.Context.Product.ComponentVersion = AggregatedReplacementText;
            }
            return new BundledEventRecord(bundle.Context, new List<EventRecord>() { item });
        }
    }
}
