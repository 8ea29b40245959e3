/*
 * Reads stored scan results through the ILdeApiManager and returns them as JSON, either for the
 * last scan or for a given number of logs. Each public method wraps a private builder, and on
 * failure falls back to an object flagged with hasPreviousResults false, so a builder failure
 * gives fallback JSON rather than an exception. Both builders mark test results cancelled through
 * ScanLogUtils. When the config asks for it, they also attach battery health data to modules whose
 * Id equals the upper-cased battery id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Services;
using NormeVik.Engine.Interfaces;
using NormeVik.Engine.Utils;
using NormeVik.LdeApi.Manager.Interfaces;
using Newtonsoft.Json;

namespace NormeVik.Engine.Services
{
    public class GetPreviousResultsService : IGetPreviousResultsService
    {
        private readonly ILdeApiManager _ldeApiManager;
        private readonly IAddinSettingsManager _addinSettingsManager;
        private readonly IBatteryCapacityService _batteryCapacityService;

        /// <summary>
        /// Each dependency left null gets a default: the shared LdeApiManager instance, a
        /// VantageServiceSettingsUtils or a new BatteryCapacityService. Callers can pass only the
        /// parts they want to substitute.
        /// </summary>
        public GetPreviousResultsService
            (ILdeApiManager ldeApiManager = null, IAddinSettingsManager addinSettingsManager = null, IBatteryCapacityService batteryCapacityService = null)
        {
            _ldeApiManager = ldeApiManager ?? LdeApi.LdeApiManager.LdeApiManager.GetInstance();
            _addinSettingsManager = addinSettingsManager ?? new VantageServiceSettingsUtils();
            _batteryCapacityService = batteryCapacityService ?? new BatteryCapacityService();
        }
        /// <summary>
        /// Returns JSON for the last scan; if BuildPreviousResults throws, including the rethrow
        /// from its own catch, the result becomes a bare object with hasPreviousResults false.
        /// </summary>
        public string GetPreviousResults(ScanLogConfig scanLogConfig)
        {
            LoggerFactory.Info<GetPreviousResultsService>("Start", "GetPreviousResults");
            PreviousResults previousResults = new PreviousResults();
            string previousResultsJson;
            try
            {
                previousResults = BuildPreviousResults(scanLogConfig);
            }
            catch (Exception e)
            {
                LoggerFactory.Error<GetPreviousResultsService>("Exception", e, "GetPreviousResults");
                previousResults = new PreviousResults
                {
                    hasPreviousResults = false
                };
            }
            finally
            {
                // Serializing in finally produces the JSON from whichever object the try or catch
                // left behind.
                previousResultsJson = JsonConvert.SerializeObject(previousResults);
                LoggerFactory.Trace<GetPreviousResultsService>("previousResultsObject:" + JsonConvert.SerializeObject(previousResults), "GetPreviousResults");
                LoggerFactory.Info<GetPreviousResultsService>("End", "GetPreviousResults");
            }
            return previousResultsJson;
        }

        /// <summary>
        /// Follows the same pattern for a list; on failure the JSON is a one-element array holding
        /// a placeholder with hasPreviousResults false.
        /// </summary>
        public string GetMultiplePreviousResults(ScanLogConfig scanLogConfig)
        {
            LoggerFactory.Info<GetPreviousResultsService>("Start", "GetMultiplePreviousResults");
            List<PreviousResults> previousResults = new List<PreviousResults>();
            string previousResultsJson;
            try
            {
                previousResults = BuildMultiplePreviousResults(scanLogConfig);
            }
            catch (Exception e)
            {
                LoggerFactory.Error<GetPreviousResultsService>("Exception", e, "GetMultiplePreviousResults");
                previousResults = new List<PreviousResults>
                {
                    new PreviousResults
                    {
                        hasPreviousResults = false
                    }
                };
            }
            finally
            {
                previousResultsJson = JsonConvert.SerializeObject(previousResults);
                LoggerFactory.Trace<GetPreviousResultsService>("previousResultsObject:" + JsonConvert.SerializeObject(previousResults), "GetMultiplePreviousResults");
                LoggerFactory.Info<GetPreviousResultsService>("End", "GetMultiplePreviousResults");
            }
            return previousResultsJson;
        }

        /// <summary>
        /// Asks the API for NumberOfLogs results and post-processes each one in place. With
        /// NumberOfLogs of 0 or less the API is not called, and the list holds only the placeholder
        /// added in finally.
        /// </summary>
        private List<PreviousResults> BuildMultiplePreviousResults(ScanLogConfig scanLogConfig)
        {
            LoggerFactory.Info<GetPreviousResultsService>("Start", "BuildMultiplePreviousResults");
            List<PreviousResults> previousResultsList = new List<PreviousResults>();
            int numberOfLogs = scanLogConfig.NumberOfLogs;
            try
            {
                if (numberOfLogs > 0)
                {
                    // GetAwaiter().GetResult() blocks until the async call completes and rethrows
                    // its exception unwrapped, so the catch below sees the original exception
                    // type.
                    var previousResultsListRetrieved = _ldeApiManager.LdeApiGetMultiplePreviousResults(numberOfLogs).GetAwaiter().GetResult();
                    // The lambda mutates each retrieved object and returns the same instance;
                    // ToList forces it to run now, inside the try, rather than when the list is
                    // later read.
                    previousResultsList = previousResultsListRetrieved.Select(previousResults =>
                    {
                        ScanLogUtils.UpdateTestResultsStatusToCancelled(previousResults.modulesResults.SelectMany(module => module.Response.GroupResults)
                                                                                  .SelectMany(groupResult => groupResult.TestResults).Cast<BaseTestResult>());
                        if (scanLogConfig.ShouldGetBatteryCapacityInfo)
                        {
                            // Ids are compared with == against the upper-cased battery id, so a
                            // module whose Id differs only in letter case gets no battery health
                            // info.
                            ScanLogUtils.AddBatteryHealthInfo(previousResults.modulesResults
                                                                          .Where(module => module.Id == ModuleInformation.BatteryId.ToUpper())
                                                                          .Cast<BaseStorableCategory>().ToList(), _batteryCapacityService);
                        }

                        return previousResults;
                    }).ToList();

                }
            }
            catch (Exception e)
            {
                LoggerFactory.Error<GetPreviousResultsService>("Exception", e, "BuildMultiplePreviousResults");
                // Emptying the list here makes the finally block add the placeholder in place of
                // any results.
                previousResultsList.Clear();
            }
            finally
            {
                // An empty list comes from zero logs requested, an API returning none, or a caught
                // exception; in each case one entry with hasPreviousResults false is added.
                if (!previousResultsList.Any())
                {
                    previousResultsList.Add(new PreviousResults
                    {
                        hasPreviousResults = false
                    });
                }
                LoggerFactory.Trace<GetPreviousResultsService>("previousResultsList:" + JsonConvert.SerializeObject(previousResultsList), "BuildMultiplePreviousResults");
                LoggerFactory.Info<GetPreviousResultsService>("End", "BuildMultiplePreviousResults");
            }
            return previousResultsList;
        }

        /// <summary>
        /// Loads the results of the scan whose start time is stored as the last scan date; without
        /// a stored date the API is not called.
        /// </summary>
        private PreviousResults BuildPreviousResults(ScanLogConfig scanLogConfig)
        {
            LoggerFactory.Info<GetPreviousResultsService>("Start", "BuildPreviousResults");
            PreviousResults previousResults = new PreviousResults();
            string lastScanStartTime = string.Empty;
            try
            {
                lastScanStartTime = _addinSettingsManager.GetLastScanDate();
                if (!string.IsNullOrEmpty(lastScanStartTime))
                {
                    previousResults = _ldeApiManager.LdeApiGetPreviousResults(lastScanStartTime).GetAwaiter().GetResult();
                    ScanLogUtils.UpdateTestResultsStatusToCancelled(previousResults.modulesResults.SelectMany(module => module.Response.GroupResults)
                                                                              .SelectMany(groupResult => groupResult.TestResults).Cast<BaseTestResult>());
                    if (scanLogConfig.ShouldGetBatteryCapacityInfo)
                    {
                        ScanLogUtils.AddBatteryHealthInfo(previousResults.modulesResults.Where(module => module.Id == ModuleInformation.BatteryId.ToUpper())
                                                                      .Cast<BaseStorableCategory>().ToList(), _batteryCapacityService);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown so the caller returns its fallback result.
                LoggerFactory.Error<GetPreviousResultsService>("Exception", e, "BuildPreviousResults");
                throw;
            }
            finally
            {
                // The flag is computed here only when no last scan date was read, from whether the
                // default object has modules. When a date was found, the flag is whatever the API
                // returned. This also runs when GetLastScanDate throws, because lastScanStartTime
                // is still empty then.
                if (string.IsNullOrEmpty(lastScanStartTime))
                {
                    previousResults.hasPreviousResults = previousResults.modulesResults.Count > 0;
                }
                LoggerFactory.Trace<GetPreviousResultsService>("previousResults:" + JsonConvert.SerializeObject(previousResults), "BuildPreviousResults");
                LoggerFactory.Info<GetPreviousResultsService>("End", "BuildPreviousResults");
            }

            return previousResults;
        }
    }
}
