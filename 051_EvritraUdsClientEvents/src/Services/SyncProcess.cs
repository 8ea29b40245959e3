/*
 * Runs one sync pass: it reads locally stored events in pages, filters, bundles and aggregates
 * them, and sends them to a cloud endpoint. SyncWithCloudAsync is the entry point. It lets only
 * one run go at a time, then checks the Internet connection, the product policy and the UDS
 * endpoint policy before paging through events after the last sync record. Each page it sends
 * produces a SyncRecord, which is saved to sync history and collected into the returned
 * SyncResult. When a page comes back empty, old events and old sync records are pruned before the
 * method returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Threading.Tasks;
using Evritra.Uds.ClientEvents.Services.Repositories;
using Evritra.Uds.ClientEvents.Services.Endpoints;
using Evritra.Uds.ClientEvents.Utilities;
using Microsoft.Extensions.Logging;
using Evritra.Uds.ClientEvents.Model;
using System.Xml;
using System.Threading;

namespace Evritra.Uds.ClientEvents.Services
{
    public class SyncProcess
    {
        /// <summary>
        /// Static, so one permit is shared by every SyncProcess instance; at most one sync runs at
        /// a time across all of them.
        /// </summary>
        private static readonly SemaphoreSlim _syncLock = new SemaphoreSlim(1, 1);
        private readonly SyncHistoryRepository _syncHistory;
        private readonly EventRepository _eventRepo;
        private readonly PolicyAgent _policyAgent;
        private readonly UdsSyncAgent _udsSyncAgent;
        private readonly ILogger _logger;
        private readonly ProductContext _productContext;
        private readonly IHttpClient _http;

        public SyncProcess(SyncHistoryRepository syncHistoryRepo,
            EventRepository eventRepo,
            PolicyAgent policyAgent,
            UdsSyncAgent udsSyncAgent,
            ProductContext productContext,
            IHttpClient http,
            ILogger logger)
        {
            // Every dependency is required; passing null for any of them throws
            // ArgumentNullException at construction.
            _syncHistory = syncHistoryRepo ?? throw new ArgumentNullException(nameof(syncHistoryRepo));
            _eventRepo = eventRepo ?? throw new ArgumentNullException(nameof(eventRepo));
            _policyAgent = policyAgent ?? throw new ArgumentNullException(nameof(policyAgent));
            _udsSyncAgent = udsSyncAgent ?? throw new ArgumentNullException(nameof(udsSyncAgent));
            _productContext = productContext ?? throw new ArgumentNullException(nameof(productContext));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _http = http ?? throw new ArgumentNullException(nameof(http));
        }

        public async Task<SyncResult> SyncWithCloudAsync()
        {
            // A timeout of zero makes this a try-acquire. If another sync holds the permit, it
            // returns false at once instead of queuing this call.
            bool acquired = await _syncLock.WaitAsync(0);
            if (!acquired)
            {
                _logger.LogWarning("SyncWithCloudAsync is already running. Skipping this call.");
                // The skipped call returns with an empty record list and never touches the
                // semaphore, so it releases nothing.
                return SyncResult.Create(SyncResult.ResultType.SyncIsAlreadyRunning);
            }

            // The try starts only after the permit is acquired, so the finally releases exactly
            // the permit this call took.
            try
            {
                var result = await GetFromDatabaseAndSendToCloud();
                _logger.LogInformation($"Sync complete. {result.GetSafeDescription()}");
                return result;
            }
            catch (Exception ex)
            {
                // Any exception that escapes the sync is logged and turned into UnexpectedProblem
                // with no records. Records saved before the failure remain in sync history.
                _logger.LogError(ex, $"Unexpected error during sync: {ex.Message}");
                return SyncResult.Create(SyncResult.ResultType.UnexpectedProblem);
            }
            finally
            {
                _syncLock.Release();
            }
        }

        /// <summary>
        /// Contains an infinite loop, which allows for any number of pages to be processed.
        /// Continues to process until there are no more events to sync.
        /// </summary>
        private async Task<SyncResult> GetFromDatabaseAndSendToCloud()
        {
            _logger.LogInformation("Requested to sync");

            // The connectivity check comes before any database or policy work, so an offline
            // device does no work and writes no sync record.
            if (!_http.IsConnectedToInternet())
            {
                _logger.LogWarning("Detected no Internet connection, so will not proceed with sync");
                return SyncResult.Create(SyncResult.ResultType.NoInternet);
            }

            // The product context from the constructor is merged with the context detected at
            // runtime. The merged context is used for the policy checks, while the plain current
            // context is later merged into each bundle.
            var currentContext = ContextUtility.GetCurrentContextForSync();
            var partialProductContext = new Context()
            {
                Product = _productContext
            };
            var libraryDefaultContext = ContextMerger.Merge(partialProductContext, currentContext);

            // The resume point is read once and stays fixed for the whole run. Paging moves
            // through events after it by offset, not by moving this record forward.
            SyncRecord lastSyncRecord = _syncHistory.GetWhereToResumeFrom();
            _logger.LogInformation(lastSyncRecord == null ? "No previous sync record found. This may happen if syncing for first time or no recorded events." : "Last sync record found: " + lastSyncRecord.GetSafeDescription());

            // The fetched policy may be null; EvaluateProductPolicy turns that into PolicyNotFound
            // before any member of the policy is used.
            ProductPolicy policy = await _policyAgent.GetProductPolicyAsync(_productContext.ProductId);

            var policyResult = EvaluateProductPolicy(policy, libraryDefaultContext, lastSyncRecord);
            if (policyResult != SyncResult.ResultType.Complete)
            {
                return SyncResult.Create(policyResult);
            }
            // Picks the endpoint entry whose Id matches the UDS agent name, ignoring case. When no
            // entry matches, the result is null and EvaluateEndpointPolicy reports
            // SyncEndpointNotFound.
            EndpointPolicy udsPolicy = policy.Endpoints.FirstOrDefault(x => x.Id != null && x.Id.Equals(Constants.NameOfUdsSyncAgent, StringComparison.OrdinalIgnoreCase));
            var (endpointResult, udsEndpointPath) = EvaluateEndpointPolicy(udsPolicy);
            if (endpointResult != SyncResult.ResultType.Complete)
            {
                // Returning here means udsPolicy is non-null and enabled, with an HTTPS path, for
                // the rest of the method, which later reads udsPolicy.Aggregation.
                return SyncResult.Create(endpointResult);
            }

            //loop until we've synced all events or encountered a stopping point
            List<SyncRecord> syncResults = new List<SyncRecord>();
            // Each loop pass handles one page of this many events. Both returned records and
            // thrown exceptions end the loop; continue moves on to the next page.
            int pageSize = Constants.ProcessEventsBatchSize;
            int page = 0;
            while (true)
            {
                try
                {
                    // The check uses greater-than, so pages 0 through the maximum are all
                    // processed. With a maximum of 2, pages 0, 1 and 2 run and the loop stops when
                    // page reaches 3.
                    if (page > Constants.MaximumNumberOfPagesToProcess)
                    {
                        _logger.LogInformation($"Reached maximum number of pages to process: {Constants.MaximumNumberOfPagesToProcess}");
                        return SyncResult.Create(SyncResult.ResultType.Complete, syncResults);
                    }

                    // Example: with a page size of 100, page 2 reads from offset 200 after the
                    // resume item, skipping the 200 events sent on pages 0 and 1.
                    int offset = pageSize * page;
                    _logger.LogInformation($"Page:{page}. Offset: {offset} Getting events after {lastSyncRecord?.InternalId ?? -1} (-1 for first time) with page size: {pageSize}");
                    List<EventRecord> newEventRecords = _eventRepo.GetEventsAfter(lastSyncRecord?.LastSyncedItem, pageSize, offset).ToList();
                    _logger.LogInformation($"Page:{page}. Offset: {offset} Found {newEventRecords.Count} new events to sync");

                    // An empty page is the only normal exit where pruning happens. Exits on the
                    // page limit, a server problem or an exception skip it.
                    if (newEventRecords.Count == 0)
                    {
                        _logger.LogInformation($"Page:{page}. Offset: {offset} .No new events to sync, last record was  {lastSyncRecord?.InternalId}");
                        PruneOldEvents();
                        PruneOldSyncRecords();
                        // An empty first page means nothing new was stored since the last sync. An
                        // empty later page ends a run that already sent earlier pages, so their
                        // records are returned.
                        return page == 0 ? SyncResult.Create(SyncResult.ResultType.CompleteNoNewEvents) : SyncResult.Create(SyncResult.ResultType.Complete, syncResults);
                    }

                    //Before aggregation or filtering
                    int originalRecordsCount = newEventRecords.Count();

                    // Ids are taken before filtering, so events removed as invalid or by policy
                    // still count as passed. The next run resumes after them instead of fetching
                    // them again.
                    int originalFirstRecordId = newEventRecords.FirstOrDefault().InternalId;
                    int originalLastRecordId = newEventRecords.Last().InternalId;

                    //Filter out invalid events - those not matching expected model
                    IEnumerable<EventRecord> validEvents = FilterLogic.FilterInvalidEvents(newEventRecords);

                    //Calculate after filter because what is filtered in-memory from original quantity, would otherwise never be reported to cloud.
                    var invalidQuantity = newEventRecords.Count() - validEvents.Count();
                    // The invalid count is logged but does not stop the sync; it is also stored in
                    // the page's SyncRecord.
                    if (invalidQuantity > 0)
                    {
                        _logger.LogWarning($"Filtered out {invalidQuantity} invalid events. {validEvents.Count()} remain.");
                    }

                    //Filter out by policy
                    //Prepare indicator of how many filtered (for debugging purposes)
                    IEnumerable<EventRecord> eventsToBeBundledAndAggregated = FilterLogic.FilterEventsByPolicy(validEvents, policy);
                    //Count after filter, because otherwise when do policy restricts its not noticed in logging.
                    int filteredOutQuantitity = validEvents.Count() - eventsToBeBundledAndAggregated.Count();
                    // Policy-filtered events are dropped for good, since the resume point still
                    // moves past them.
                    if (filteredOutQuantitity > 0)
                    {
                        _logger.LogWarning($"Filtered out {filteredOutQuantitity} of {validEvents.Count()} events due to policy. {eventsToBeBundledAndAggregated.Count()} remain.");
                    }

                    //Bundle by context and conditionally aggregate
                    //Apply same agg for all from this endpoint.
                    var aggregatedBundles = BundleAndAggregateRecords(eventsToBeBundledAndAggregated, currentContext, udsPolicy.Aggregation, policy.ExcludedAggregationActions);

                    //send to cloud
                    var sendResult = await _udsSyncAgent.SendAsync(aggregatedBundles, udsEndpointPath);
                    // A failed send is logged, but a SyncRecord is still written so the failure
                    // shows in sync history with its counts.
                    if (sendResult != SendResult.Success)
                    {
                        _logger.LogError($"Non-Success when sending events {sendResult}");
                    }
                    else
                    {
                        _logger.LogInformation($"Success when syncing events");
                    }

                    // One record sums up the whole page: all bundles, the pre-filter counts and
                    // the first and last ids read from the database.
                    SyncRecord syncRecord = MakeSyncRecordFromResults(sendResult, aggregatedBundles, udsPolicy, originalRecordsCount, invalidQuantity, filteredOutQuantitity, originalFirstRecordId, originalLastRecordId);
                    _logger.LogInformation($"Page:{page}. Offset: {offset}. Adding Sync record: {StringUtility.Sanitize(syncRecord.GetSafeDescription())}");

                    // The id returned by the history store is copied onto the record, so the
                    // records handed back in SyncResult carry their stored ids.
                    syncRecord.InternalId = _syncHistory.AddRecord(syncRecord);
                    syncResults.Add(syncRecord);

                    // Only ServerProblem stops the run. Any other non-success result is recorded
                    // and paging continues with the next page.
                    if (sendResult == SendResult.ServerProblem)
                    {
                        _logger.LogWarning("Server problem, so will not attempt to send the rest");
                        return SyncResult.Create(SyncResult.ResultType.SyncServerError, syncResults);
                    }

                    // Continue still runs the finally block, so the page number goes up before the
                    // next pass.
                    continue;
                }
                catch (Exception ex)
                {
                    // Unlike the outer catch, this keeps the records of pages already sent, so the
                    // caller sees partial progress.
                    _logger.LogError(ex, $"Error during sync. Page {page}: {ex.Message}");
                    return SyncResult.Create(SyncResult.ResultType.UnexpectedProblem, syncResults);
                }
                finally
                {
                    // Runs on every exit from the try, including the returns. That only matters
                    // for the next pass after continue.
                    page++;
                }
            }
        }

        /// <summary>
        /// Deletes events that are both older than the retention period and before the last synced
        /// item. Both conditions must hold, so recently sent events stay for a while.
        /// </summary>
        private void PruneOldEvents()
        {
            try
            {
                // Reads the resume point again, so it reflects the records saved during this run
                // rather than the one read at the start.
                SyncRecord lastSyncRecord = _syncHistory.GetWhereToResumeFrom();
                // Nothing is deleted when there is no history, or when the latest record is marked
                // for retry after a server problem, so events that may need resending are kept.
                if (lastSyncRecord != null && !lastSyncRecord.ShouldRetry)
                {
                    DateTime retentionTime = DateTime.UtcNow - Constants.PostSyncEventRetentionPeriod;
                    _logger.LogInformation($"Deleting events before ID {lastSyncRecord.LastSyncedItem} " +
                                           $"more than {Constants.PostSyncEventRetentionPeriod.Days} days old " +
                                           $"(before " + TimeTools.ToString(retentionTime) + ").");
                    var rowsDeleted = _eventRepo.DeleteEventsBefore(lastSyncRecord.LastSyncedItem, retentionTime);
                    _logger.LogInformation($"Successfully deleted {rowsDeleted} rows.");
                }
            }
            catch (Exception e)
            {
                // Pruning errors are logged and swallowed, so a cleanup failure never changes the
                // sync result.
                _logger.LogError(e, $"Failed to prune old events: {e.Message}");
            }
        }

        private void PruneOldSyncRecords()
        {
            try
            {
                // Sync records older than this cutoff are removed; like event pruning, failures
                // are only logged.
                var prunePriorTo = DateTime.UtcNow - Constants.PostSyncSyncRecordRetentionPeriod;
                _logger.LogInformation($"Deleting completed sync records before {prunePriorTo}");
                var rowsDeleted = _syncHistory.PruneSyncRecordsBefore(prunePriorTo);
                _logger.LogInformation($"Successfully deleted {rowsDeleted} rows");
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Failed to prune old sync records: {e.Message}");
            }
        }

        /// <summary>
        /// Returns the stored sync history as the repository provides it, with no filtering here.
        /// </summary>
        public IEnumerable<SyncRecord> GetSyncRecords()
        {
            return _syncHistory.GetSyncHistory();
        }

        /// <summary>
        /// Single SyncRecord to encompass all bundled events sent to cloud.
        /// </summary>
        private static SyncRecord MakeSyncRecordFromResults(SendResult result, IEnumerable<BundledEventRecord> bundles, EndpointPolicy policy, int originalQuantity, int invalidQuantity, int filteredOutQuantity, int firstItemId, int lastItemId)
        {
            // TotalQuantity counts events after aggregation. Example: bundles holding 4, 5 and 1
            // events give 10; on Success, SuccessQuantity is 10 and FailQuantity 0, otherwise the
            // reverse.
            var totalQuantity = bundles.Sum(b => b.Events.Count());
            var stats = new SyncStats()
            {
                OriginalQuantity = originalQuantity,
                AggregationType = policy.Aggregation.ToString(),
                EndpointId = policy.Id,
                TotalQuantity = totalQuantity,
                BundleQuantity = bundles.Count(),
                SuccessQuantity = result == SendResult.Success ? totalQuantity : 0,
                FailQuantity = result != SendResult.Success ? totalQuantity : 0,
                FirstSyncedItem = firstItemId,
                FilteredOutQuantity = filteredOutQuantity,
                InvalidQuantity = invalidQuantity
            };
            // ShouldRetry is set only for ServerProblem. PruneOldEvents checks it and keeps events
            // while the latest record asks for a retry.
            var record = new SyncRecord
            {
                OccuredAt = DateTime.UtcNow,
                AllSuccess = result == SendResult.Success,
                ShouldRetry = result == SendResult.ServerProblem,
                LastSyncedItem = lastItemId,
                Stats = stats
            };

            return record;
        }

        /// <summary>
        /// Return Uri if allowable path, so that we don't send unencrypted events in cleartext.
        /// </summary>
        private Uri GetAndValidateEndpoint(string endpoint)
        {
            // Each rejection returns null, which EvaluateEndpointPolicy reports as
            // SyncEndpointNotValid.
            if (string.IsNullOrEmpty(endpoint))
            {
                _logger.LogWarning($"Sync endpoint is not configured for product");
                return null;
            }

            // The boolean result is ignored; a failed parse leaves syncEndpoint null, which the
            // next check catches. Relative paths fail because UriKind.Absolute is required.
            Uri.TryCreate(endpoint, UriKind.Absolute, out Uri syncEndpoint);
            if (syncEndpoint == null)
            {
                _logger.LogWarning($"Endpoint not empty, but also not complete URI: " + StringUtility.Sanitize(endpoint));
                return null;
            }

            // Only the https scheme passes, so an http URL is rejected even when it is otherwise
            // well formed.
            if (syncEndpoint.Scheme != Uri.UriSchemeHttps)
            {
                _logger.LogWarning($"Endpoint not HTTPS: " + StringUtility.Sanitize(endpoint));
                return null;
            }

            return syncEndpoint;
        }

        /// <summary>
        /// Returns the result type together with the endpoint. The Uri is non-null only when the
        /// result is Complete.
        /// </summary>
        private Tuple<SyncResult.ResultType, Uri> EvaluateEndpointPolicy(EndpointPolicy udsPolicy)
        {
            if (udsPolicy == null)
            {
                _logger.LogWarning("No UDS policy found for product");
                return new Tuple<SyncResult.ResultType, Uri>(SyncResult.ResultType.SyncEndpointNotFound, null);
            }
            // Any Ableness value other than Enabled disables the endpoint, not just an explicit
            // disabled value.
            if (udsPolicy.Ableness != Ableness.Enabled)
            {
                _logger.LogInformation($"UDS Sync is not enabled for product. Actual: {udsPolicy.Ableness}");
                return new Tuple<SyncResult.ResultType, Uri>(SyncResult.ResultType.SyncEndpointNotEnabled, null);
            }

            Uri syncEndpoint = GetAndValidateEndpoint(udsPolicy.Path);
            // A null from GetAndValidateEndpoint makes the null-conditional yield null, which
            // counts as whitespace here and gives SyncEndpointNotValid.
            if (string.IsNullOrWhiteSpace(syncEndpoint?.AbsolutePath))
            {
                return new Tuple<SyncResult.ResultType, Uri>(SyncResult.ResultType.SyncEndpointNotValid, null);
            }

            return new Tuple<SyncResult.ResultType, Uri>(SyncResult.ResultType.Complete, syncEndpoint);
        }

        /// <summary>
        /// Checks run in a fixed order: policy present, enabled, SDK version, product version,
        /// minimum time between syncs, then sampling. The first failing check decides the result.
        /// </summary>
        private SyncResult.ResultType EvaluateProductPolicy(ProductPolicy policy, Context currentContext, SyncRecord lastSyncRecord)
        {
            if (policy == null)
            {
                _logger.LogWarning("No policy found for product: " + _productContext.ProductId);
                return SyncResult.ResultType.PolicyNotFound;
            }
            if (policy.Ableness != Ableness.Enabled)
            {
                _logger.LogInformation($"Sync is not enabled for product. Actual: {policy.Ableness}");
                return SyncResult.ResultType.SyncNotEnabledForProduct;
            }

            // A blank version in the context falls back to the version detected from the running
            // SDK or process, so the check always has a value to compare.
            var sdkVersionToCheck = string.IsNullOrWhiteSpace(currentContext.Product?.SyncSdkVersion) ? ContextUtility.GetCurrentSdkVersion() : currentContext.Product.SyncSdkVersion;
            var productVersionToCheck = string.IsNullOrWhiteSpace(currentContext.Product?.ProductVersion) ? ContextUtility.GetCurrentProcessVersion() : currentContext.Product.ProductVersion;

            if (!FilterLogic.IsRequiredVersionSufficient(policy.MinimumSdkVersion, sdkVersionToCheck))
            {
                _logger.LogInformation("Sync is not enabled for product due to SDK version. Required: " + StringUtility.Sanitize(policy.MinimumSdkVersion) + " Actual: " + currentContext.Product?.SyncSdkVersion);
                return SyncResult.ResultType.DisabledDueToMinimumSdkVersion;
            }
            if (!FilterLogic.IsRequiredVersionSufficient(policy.MinimumProductVersion, productVersionToCheck))
            {
                _logger.LogInformation("Sync is not enabled for product due to Product Version Required: " + StringUtility.Sanitize(policy.MinimumProductVersion) + " Actual: " + currentContext.Product?.ProductVersion);
                return SyncResult.ResultType.DisabledDueToMinimumProductVersion;
            }

            // The minimum interval applies only when a previous sync record exists, so a first
            // sync is never held back by it.
            if (lastSyncRecord != null && !string.IsNullOrWhiteSpace(policy.MinimumPeriodBetween))
            {
                var defaultDuration = TimeSpan.FromDays(1);
                try
                {
                    // XmlConvert reads an ISO 8601 duration, such as PT6H for six hours. If
                    // parsing fails, the one-day default set above stays in force.
                    defaultDuration = XmlConvert.ToTimeSpan(policy.MinimumPeriodBetween);
                }
                catch (Exception)
                {
                    _logger.LogError($"Failed to parse minimum period between sync: " + StringUtility.Sanitize(policy.MinimumPeriodBetween) + ". Will default to P1D");
                }

                var age = DateTime.UtcNow - lastSyncRecord.OccuredAt;
                // Example: with P1D and a last sync two hours ago, the age of 2 hours is less than
                // 24 hours, so this run is refused.
                if (age < defaultDuration)
                {
                    _logger.LogInformation($"Required time between sync is {StringUtility.Sanitize(policy.MinimumPeriodBetween)}.  Required: {defaultDuration.TotalDays}, Actual: {age.TotalDays}");
                    return SyncResult.ResultType.DisabledDueToRequiredMinimumTime;
                }
            }

            if (policy.SamplingPercentage != null)
            {
                // Sampling is decided from the device's anonymous id, so a device stays on the
                // same side of a given percentage.
                if (!FilterLogic.IsApplicableWithinSamplingRate(currentContext.Device?.AnonymousDeviceIdv1, policy.SamplingPercentage.Value))
                {
                    _logger.LogInformation($"Sync is not enabled for product. Sample rate: {policy.SamplingPercentage.Value}");
                    return SyncResult.ResultType.DisabledDueToSampleRate;
                }
            }
            return SyncResult.ResultType.Complete;
        }


        /// <summary>
        /// The outcome of one sync call: a result type plus the SyncRecords saved during it, one
        /// per page sent.
        /// </summary>
        public class SyncResult
        {
            /// <summary>
            /// Serializes the result as its enum name instead of its numeric value.
            /// </summary>
            [JsonConverter(typeof(JsonStringEnumConverter))]
            public ResultType Result
            {
                get;
                private set;
            }

            public IEnumerable<SyncRecord> Records
            {
                get;
                private set;
            }

            public static SyncResult Create(ResultType result)
            {
                return Create(result, null);
            }
            /// <summary>
            /// A null record list is replaced with an empty one, so Records is never null for
            /// results made here and GetSafeDescription can sum over it.
            /// </summary>
            public static SyncResult Create(ResultType result, IEnumerable<SyncRecord> records)
            {
                return new SyncResult
                {
                    Result = result,
                    Records = records ?? new List<SyncRecord>()
                };
            }

            /// <summary>
            /// Sums the stats over all page records. Example: two pages with 100 and 50 original
            /// events give Original:150. Method shows the aggregation type of the first record, or
            /// null when there are none.
            /// </summary>
            public string GetSafeDescription()
            {
                return $"Result: {this.Result}. " +
                    $"Pages: {this.Records?.Count() ?? 0}. " +
                    $"Original:{this.Records.Sum(x => x.Stats.OriginalQuantity)}. " +
                    $"Bundles:{this.Records.Sum(x => x.Stats.BundleQuantity)}. " +
                    $"Aggregated: {this.Records.Sum(x => x.Stats.TotalQuantity)}. " +
                    $"Method: {Records.FirstOrDefault()?.Stats.AggregationType ?? "null"} " +
                    $"";
            }

            /// <summary>
            /// UnexpectedProblem is the first member, so it is also the default value of
            /// ResultType.
            /// </summary>
            public enum ResultType
            {
                UnexpectedProblem,
                Complete,
                CompleteNoNewEvents,
                NoInternet,
                SyncServerError,
                SyncNotEnabledGlobally,
                SyncNotEnabledForProduct,
                SyncEndpointNotFound,
                SyncEndpointNotValid,
                SyncEndpointNotEnabled,
                PolicyNotFound,
                DisabledDueToMinimumSdkVersion,
                DisabledDueToMinimumProductVersion,
                DisabledDueToSampleRate,
                DisabledDueToRequiredMinimumTime,
                SyncIsAlreadyRunning
            }
        }

        /// <summary>
        /// Gets all applicable and relevant <see cref="BundledEventRecord" />, and conditionally applies aggregation on them.
        /// </summary>
        private IEnumerable<BundledEventRecord> BundleAndAggregateRecords(IEnumerable<EventRecord> eventRecords, Context context, AggregationMethod aggregationMethod, IEnumerable<string> excludeAggregationActions)
        {
            // Collects one output bundle per context bundle. Each output keeps the events excluded
            // from aggregation first, followed by the aggregated ones.
            var bundlesToSyncAndAggregates = new List<BundledEventRecord>();
            int before = eventRecords.Count();
            IEnumerable<BundledEventRecord> bundles = EventAggregator.BundleByContext(eventRecords);
            _logger.LogInformation($"Bundled {eventRecords.Count()} events into {bundles.Count()} bundles, each with same context");
            var counter = 0;
            foreach (BundledEventRecord bundle in bundles)
            {
                int quantityToEvaluate = bundle.Events.Count();
                _logger.LogInformation($"Working on bundle {counter} of {bundles.Count()}");
                // The current context is merged into each bundle's context, and the bundle object
                // is changed in place.
                var mergedContext = ContextMerger.Merge(context, bundle.Context);
                bundle.Context = mergedContext;

                //Only applicable to stuff from Events
                static bool isEligibleForAggregation(EventRecord x, IEnumerable<string> excludeAggregationActions)
                {
                    // With a non-empty exclusion list, an event with a null Event is excluded from
                    // aggregation, because the last clause needs Event to be non-null.
                    return excludeAggregationActions == null || //no exclusions, all can be aggregated
                                !excludeAggregationActions.Any() ||  //no exclusions, all can be aggregated
                                (x.Event != null && //not null
                                !excludeAggregationActions.Contains(x.Event.Action, StringComparer.OrdinalIgnoreCase)); //not in exclusions
                }
                // Each event lands in exactly one of the two lists. Example: exclusions [click]
                // and actions click, View, view put click aside and send both view events to
                // aggregation, since the match ignores case.
                var okToBeAggregated = bundle.Events.Where(x => isEligibleForAggregation(x, excludeAggregationActions)).ToList();
                var excludedFromAggregation = bundle.Events.Where(x => !isEligibleForAggregation(x, excludeAggregationActions)).ToList();

                // Only the eligible events are left on the bundle before it is aggregated, so
                // excluded events are never merged.
                bundle.Events = okToBeAggregated;
                BundledEventRecord aggregatedBundle = EventAggregator.Aggregate(bundle, aggregationMethod);

                _logger.Log(LogLevel.Information, $"Using Aggregation={aggregationMethod}.  Original quantity: {quantityToEvaluate}.  " +
                    $"{excludedFromAggregation.Count} are excluded from aggregation. {okToBeAggregated.Count} were aggregated to {aggregatedBundle.Events.Count()} events.");

                //combine pre and post aggregation events back into bundle
                excludedFromAggregation.AddRange(aggregatedBundle.Events);
                // The excluded events, now followed by the aggregated ones, become the bundle's
                // event list, so nothing excluded is lost from the send.
                aggregatedBundle.Events = excludedFromAggregation;
                bundlesToSyncAndAggregates.Add(aggregatedBundle);
                counter += 1;
            }

            var beforeBundleCount = bundles.Count();
            var afterBundleCount = bundlesToSyncAndAggregates.Sum(x => x.Events.Count());
            // Logs the input event count, the number of context bundles and the total number of
            // events after aggregation.
            _logger.LogInformation($"Aggregation result: {before} records into {beforeBundleCount} bundles and {afterBundleCount} events.");
            return bundlesToSyncAndAggregates;
        }
    }
}
