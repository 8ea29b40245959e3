/*
 * Collects contract request/response timings and sends them in batches on a dedicated background
 * thread. SendContractPerformanceEvent appends a record to a shared queue under a lock and signals
 * the runner. The runner wakes, waits two seconds so more records can gather, and swaps out the
 * whole queue. It then turns the records into JSON in groups of six and sends each group as one
 * merged payload. Records whose Performance data shows a normal result are dropped, as are records
 * that fail to parse. Stop ends the loop after one last drain.
 */
using Evritra.VantageService.Utilities;
using DraneVo.Features.Metrics.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Windows.Data.Json;

namespace DraneVo.Features.Metrics.Helper
{
    public sealed class ContractPerformance
    {
        /// <summary>
        /// Besides running the loop, this thread object is the lock guarding _taskQueue for both
        /// producers and the runner.
        /// </summary>
        private static readonly Thread CacheThread;
        /// <summary>
        /// An AutoResetEvent folds several Set calls made before the next WaitOne into a single
        /// wake-up. No records are lost this way because each wake drains the whole queue.
        /// </summary>
        private static readonly AutoResetEvent MetricComeSignal;
        /// <summary>
        /// The runner replaces this list instead of clearing it, so every read or write must happen
        /// inside lock (CacheThread).
        /// </summary>
        private static List<Dictionary<string, string>> _taskQueue;
        private static bool _cancellationTokenRequested;

        static ContractPerformance()
        {
            MetricComeSignal = new AutoResetEvent(false);
            _taskQueue = new List<Dictionary<string, string>>();
            _cancellationTokenRequested = false;
            // Marked as a background thread so it does not keep the process alive on exit.
            CacheThread = new Thread(MetricDeliveryRunner)
            {
                Name = "ContractPeformanceSendThread",
                IsBackground = true
            };
            CacheThread.Start();
        }

        /// <summary>
        /// Records with a null or empty request are ignored. The timeSpan value is stored as a
        /// decimal string and later placed under the "shell" performance key.
        /// </summary>
        public static void SendContractPerformanceEvent(string requestStr, long timeSpan, string responseStr, string errorMsg)
        {
            if (string.IsNullOrEmpty(requestStr))
            {
                return;
            }

            lock (CacheThread)
            {
                string limitedErrorMsg = errorMsg ?? string.Empty;
                // The error text is capped at 100 characters, e.g. a 250-character message keeps
                // its first 100.
                if (limitedErrorMsg.Length > 100)
                {
                    limitedErrorMsg = limitedErrorMsg.Substring(0, 100);
                }

                _taskQueue.Add(new Dictionary<string, string>
                {
                    { "request", requestStr },
                    { "timeSpan", string.Format("{0}", timeSpan) },
                    { "response", responseStr ?? string.Empty },
                    { "errorMsg", limitedErrorMsg }
                });

                MetricComeSignal.Set();
            }
        }

        public static void Stop()
        {
            // The loop checks the flag only at the top. After this Set the runner still sleeps,
            // drains and sends whatever is queued, and then exits.
            _cancellationTokenRequested = true;
            MetricComeSignal.Set();
        }

        private static void MetricDeliveryRunner()
        {
            while (!_cancellationTokenRequested)
            {
                MetricComeSignal.WaitOne();
                // The pause batches records that arrive in quick bursts into one drain.
                Thread.Sleep(2000);
                List<Dictionary<string, string>> eventList = null;
                lock (CacheThread)
                {
                    if (_taskQueue.Count > 0)
                    {
                        // The swap takes the filled list out under the lock. Parsing and sending
                        // then happen outside it, so producers are not blocked during network
                        // work.
                        eventList = _taskQueue;
                        _taskQueue = new List<Dictionary<string, string>>();
                    }
                }

                if (eventList is not null)
                {
                    try
                    {
                        // Splitting into groups of six means 14 records go out as three payloads
                        // of 6, 6 and 2. An exception thrown while sending one group ends this
                        // batch; the remaining groups are not retried.
                        Split(eventList, 6).ForEach((List<Dictionary<string, string>> package) =>
                        {
                            if (package.Count > 0)
                            {
                                JsonArray jsonEvents = MergedEvents(package);
                                if (jsonEvents.Count > 0)
                                {
                                    FlushEvents(jsonEvents);
                                }
                            }
                        });
                    }
                    catch (Exception) { }
                }
            }
        }

        private static JsonArray MergedEvents(List<Dictionary<string, string>> metricEvents)
        {
            JsonArray jsonEvents = new JsonArray();
            foreach (var metricEvent in metricEvents)
            {
                // A null result means the record was filtered out as expected or failed to parse,
                // and it is left out of the array.
                JsonObject contractPerformanceEvent = CreatePerformanceEvent(metricEvent);

                if (contractPerformanceEvent is not null)
                {
                    jsonEvents.Add(contractPerformanceEvent);
                }
            }

            return jsonEvents;
        }

        private static JsonObject CreatePerformanceEvent(Dictionary<string, string> metricSource)
        {
            try
            {
                string requestStr = metricSource["request"];
                string shellPerformance = metricSource["timeSpan"];
                string responseStr = metricSource["response"];
                string responseErrorMsg = metricSource["errorMsg"];

                var request = SerializeUtil.Serialization<Request>.FromJson(requestStr);
                var response = (string.IsNullOrEmpty(responseStr)) ? new Response() { ErrorCode = -999 } : SerializeUtil.Serialization<Response>.FromJson(responseStr);
                // An empty dictionary is used when Performance is missing, so the check and the
                // "shell" entry below always have a dictionary to work on.
                if (response.Performance is null)
                {
                    response.Performance = new Dictionary<string, string>();
                }

                // The filter looks only at the Performance entries, not at response.ErrorCode.
                if (IsExpectedResult(response.Performance))
                {
                    return null;
                }

                // The shell timing is added after the filter, so it never affects whether a record
                // is sent.
                response.Performance["shell"] = shellPerformance;
                // The service's own ErrorDesc, when present, replaces the caller's error message.
                if (!string.IsNullOrEmpty(response.ErrorDesc))
                {
                    responseErrorMsg = response.ErrorDesc;
                }

                JsonObject contractFields = new JsonObject
                {
                    { "Contract", JsonValue.CreateStringValue(request.Contract) },
                    { "Command", JsonValue.CreateStringValue(request.Command) },
                    { "Performance", MetricsUtil.ToJsonObject(response.Performance) },
                    { "ErrorCode", JsonValue.CreateNumberValue(response.ErrorCode) },
                    { "ErrorMessage", JsonValue.CreateStringValue(responseErrorMsg ?? string.Empty) }
                };

                try
                {
                    // The Host and UriPath fields come from the most recent launch URL. An empty
                    // or relative URL makes the Uri constructor throw, and then both fields are
                    // simply omitted.
                    Uri lastLaunchUri = new Uri(MetricsUtil.LastLaunchUrl ?? string.Empty);
                    contractFields["Host"] = JsonValue.CreateStringValue(lastLaunchUri.Authority);
                    contractFields["UriPath"] = JsonValue.CreateStringValue(lastLaunchUri.AbsolutePath);
                }
                catch { }

                // Each record is wrapped in an envelope that MetricsUtil.CreateMergedMetricsEvent
                // combines into one payload; e_cnt is always 1 per record.
                JsonObject record = new JsonObject
                {
                    { "e_name", JsonValue.CreateStringValue("ContractPerformance") },
                    { "e_cnt", JsonValue.CreateNumberValue(1) },
                    { "e_prty", JsonValue.CreateNumberValue(1) },
                    { "e_time", JsonValue.CreateStringValue(MetricsUtil.GetUtcTimeString()) },
                    { "e_data", contractFields }
                };

                return record;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"Error when sending contract performance metrics: {ex.Message}");
            }

            return null;
        }

        private static bool IsExpectedResult(Dictionary<string, string> dic)
        {
            long errorCode = TakeLongProperty(dic, "ErrorCode");
            long standardCode = TakeLongProperty(dic, "service");

            // For example, ErrorCode "0" with service "200" is treated as expected and dropped.
            // ErrorCode "0" with service "1500", or any nonzero ErrorCode, is sent. Missing keys
            // count as 0, so a dictionary with neither key is dropped.
            return (errorCode == 0 && standardCode < 1000);
        }

        private static long TakeLongProperty(Dictionary<string, string> dic, string property)
        {
            long result = 0;
            if (dic.ContainsKey(property))
            {
                try
                {
                    // Text that is not a valid long leaves the result at 0.
                    result = long.Parse(dic[property]);
                }
                catch { }
            }

            return result;
        }

        private static void FlushEvents(JsonArray eventArray)
        {
            string data = MetricsUtil.CreateMergedMetricsEvent(eventArray);
            // When the merge returns null, nothing is sent for this group.
            if (data is not null)
            {
                MetricsUtil.SendMetrics(data);
            }
        }

        private static List<List<T>> Split<T>(IList<T> source, int groupSize)
        {
            // Integer division by the group size puts consecutive items together while keeping
            // their order, e.g. indexes 0–5 form group 0 and 6–11 form group 1.
            return source.Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / groupSize)
                .Select(x => x.Select(v => v.Value).ToList()).ToList();
        }
    }
}
