/*
 * Wraps a lazily built LDE API client in one shared manager and exposes async operations that load
 * modules, run scans, run bad-sector recovery and the thermal tool, and read back log history.
 * LdeApiGetItemsToScan has to run first: it fills the shared module list and the UAC-denied flag
 * that the scan, estimate, recovery and thermal tool calls read. A one-slot semaphore lets only
 * one guarded operation at a time touch the client or that shared state; LdeApiCancelScan and
 * LdeApiGetStatus do not take it. Around most client calls the process working directory is
 * switched to the assembly's directory and restored in finally. Execution results arrive through
 * callbacks that fold each result into an aggregator, and the returned response is mapped from
 * that aggregator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Evritra.LdeApi.Client;
using Evritra.LdeApi.Core.Enums;
using Evritra.LdeApi.Core.Exceptions;
using Evritra.LdeApi.Core.Models;
using NormeVik.Core.Constants;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.Metrics;
using NormeVik.Core.Utils;
using NormeVik.Core.Wrapper;
using NormeVik.Core.Wrapper.Interfaces;
using NormeVik.LdeApi.Manager.Factories;
using NormeVik.LdeApi.Manager.Interfaces;
using NormeVik.LdeApi.Manager.Services;
using NormeVik.LdeApi.Manager.Wrappers;
using NormeVik.LdeApi.Mapper.Mappers.DoRecoverBadSectors;
using NormeVik.LdeApi.Mapper.Mappers.DoScan;
using NormeVik.LdeApi.Mapper.Mappers.GetPreviousResults;
using NormeVik.LdeApi.Mapper.Mappers.GetScanLog;
using NormeVik.LdeApi.Mapper.Mappers.ItemsToScan;
using NormeVik.LdeApi.Mapper.Mappers.ThermalTool;
using NormeVik.LdeApi.Mapper.Models;
using NormeVik.LdeApi.Mapper.ModelMappers;
using Newtonsoft.Json;

using DoScanRequest = NormeVik.Core.DataTypes.DoScanRequest;
using DoThermalToolRequest = NormeVik.Core.DataTypes.DoThermalToolRequest;
using EstimatedTimeModel = NormeVik.Core.Models.EstimatedTimeModel;
using RecoverBadSectorsRequest = NormeVik.Core.DataTypes.RecoverBadSectorsRequest;
using Module = Evritra.LdeApi.Core.Models.Module;

namespace NormeVik.LdeApi.LdeApiManager
{
    /// <summary>
    /// The constructor is private, so GetInstance is the only way to get an instance, and every
    /// caller shares the same _modules, UAC flag and client.
    /// </summary>
    public sealed class LdeApiManager : ILdeApiManager
    {
        /// <summary>
        /// An initial and maximum count of 1 makes this an async mutex. It is not reentrant, so a
        /// guarded method must not await another guarded method of this class while it holds the
        /// semaphore.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreToControlEndPointsAccess = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Not readonly because ChangeServerMode swaps in a fresh Lazy. The client is built by
        /// LdeApiClientFactory on the first access to Value, so creating the manager does not
        /// create a client.
        /// </summary>
        private Lazy<LdeApiClient> _ldeApi;
        /// <summary>
        /// Holds the modules loaded by LdeApiGetItemsToScan, or fakes when elevation was denied.
        /// The scan, estimate, recovery and thermal tool mappers select from this list, so they see
        /// an empty list until that method has run.
        /// </summary>
        private List<Module> _modules = new List<Module>();
        /// <summary>
        /// Starts as true. Before the first successful module load, LdeApiDoScan therefore takes
        /// the mock path, GetEstimatedTimes returns an empty model and LdeApiCancelScan returns
        /// without aborting anything.
        /// </summary>
        private bool _isUacDeniedByUser = true;
        /// <summary>
        /// Built without the client and given both log directories; the last-start-time,
        /// previous-results and scan-log queries read history through it. Instance initializers run
        /// after static ones, so the two path fields below are already set here.
        /// </summary>
        private readonly LogHistoryService _logHistoryService = new LogHistoryService(_systemOrAdminLogPath, _userLogPath, null, null);
        
        private LdeApiManager()
        {
            LoggerFactory.Info<LdeApiManager>("Start", ".ctor");
            // Only wraps the factory. The client, and with it the read of ServerInitMode, is
            // created on the first access to _ldeApi.Value.
            _ldeApi = new Lazy<LdeApiClient>(LdeApiClientFactory);
            LoggerFactory.Info<LdeApiManager>("End", ".ctor");
        }
        
        /// <summary>
        /// Both log directories are resolved once, at type initialization, and LdeApiClientFactory
        /// picks one of them by ServerInitMode.
        /// </summary>
        private static readonly string _systemOrAdminLogPath = LogConstants.SystemOrAdminLogsDir.AddTrailingDirectorySeparator();
        private static readonly string _userLogPath = LogConstants.UserLogsDir.AddTrailingDirectorySeparator();
        /// <summary>
        /// Captured once at type initialization. Every finally therefore restores this directory,
        /// not whichever directory was current when the method was entered.
        /// </summary>
        private static readonly string _currentDir = Directory.GetCurrentDirectory();
        /// <summary>
        /// The directory of the executing assembly. Methods make it the process working directory
        /// before calling the client.
        /// </summary>
        private static readonly string _ffiDllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly()?.Location ?? string.Empty);

        /// <summary>
        /// LdeApiClientFactory reads this each time it builds a client, so a new value only affects
        /// the next client. It takes effect if set before the first client access, or through
        /// ChangeServerMode, which rebuilds the client.
        /// </summary>
        public static ServerInitMode ServerInitMode { get; set; } = ServerInitMode.SystemOrAdmin;

        /// <summary>
        /// Builds the client for the current ServerInitMode: User mode logs to the user directory
        /// and any other mode to the system/admin directory. RecordLdeApiUacMetrics is passed as
        /// the UAC status callback. The Lazy uses its default mode, so an exception thrown here is
        /// cached and rethrown on every later access to that Lazy.
        /// </summary>
        private static LdeApiClient LdeApiClientFactory()
        {
            LoggerFactory.Info<LdeApiManager>("Start", nameof(LdeApiClientFactory));
            try
            {
                var logPath = ServerInitMode == ServerInitMode.User ? _userLogPath : _systemOrAdminLogPath;
                LoggerFactory.Info<LdeApiManager>(
                    $"{nameof(ServerInitMode)}:{ServerInitMode}, logs:[{logPath}]",
                    nameof(LdeApiClientFactory));

                return new LdeApiClient(logPath, new LdeApiLogger(), RecordLdeApiUacMetrics, ServerInitMode,
                    "GarneVel-(NormeVik)");
            }
            finally
            {
                LoggerFactory.Info<LdeApiManager>("End", nameof(LdeApiClientFactory));
            }
        }

        /// <summary>
        /// Provide thread-safe singleton access to LDE API manager.
        /// The static Lazy implementation doesn't require locks to guarantee thread safety, which makes it faster.
        /// </summary>
        private static readonly Lazy<LdeApiManager> _instance = new Lazy<LdeApiManager>(() => 
            new LdeApiManager());
        
        /// <summary>
        /// Returns the one shared manager. The first call runs the private constructor, which still
        /// creates no client.
        /// </summary>
        public static LdeApiManager GetInstance()
        {
            return _instance.Value;
        }

        /// <summary>
        /// Loads the requested modules into the client and returns them as items to scan, in the
        /// order they appear in the request. If elevation is denied, fake modules stand in and
        /// IsUacDenied is set; on any other failure the module list is cleared. The response is
        /// built in finally, so the success path and both failure paths return one instead of
        /// throwing.
        /// </summary>
        public async Task<ItemsToScanResponse> LdeApiGetItemsToScan(List<string> modulesRequestedFromVantage)
        {
            var itemsToScanResponseMapper = new ItemsToScanResponseMapper();
            var response = new ItemsToScanResponse();
            LoggerFactory.Info<LdeApiManager>("Start", nameof(LdeApiGetItemsToScan));
            LoggerFactory.Trace<LdeApiManager>(
                $"ModulesRequestedFromVantage: {modulesRequestedFromVantage}",
                nameof(LdeApiGetItemsToScan));
            // Converts the request list into the array that LoadModules takes.
            var modulesToBeLoaded = itemsToScanResponseMapper.ItemsToScanRequestToStringArray(modulesRequestedFromVantage);
            LoggerFactory.Trace<LdeApiManager>("modulesToBeLoaded:" + JsonConvert.SerializeObject(modulesToBeLoaded),
                nameof(LdeApiGetItemsToScan));
            // This is awaited right before the try, so the Release in finally pairs with a wait
            // that has completed.
            await _semaphoreToControlEndPointsAccess.WaitAsync();
            
            try
            {
                Directory.SetCurrentDirectory(_ffiDllPath);
                // Replaces the shared module list that every later scan, estimate and tool call
                // maps against.
                _modules = await _ldeApi.Value.LoadModules(modulesToBeLoaded);
                // Cleared only after LoadModules succeeds. A failure other than elevation denial
                // leaves the flag at its previous value.
                _isUacDeniedByUser = false;
                // Applies the light theme after every successful load, which overrides a theme set
                // earlier through UpdateWidgetSettings.
                _ldeApi.Value.UpdateWidgetsSettings(LdeWidgetSettings.GetModuleSettings("light"));
            }
            catch (UserElevationDeniedException e)
            {
                _isUacDeniedByUser = true;
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(LdeApiGetItemsToScan));
                LoggerFactory.Debug<LdeApiManager>("Creating fake modules", nameof(LdeApiGetItemsToScan));
                // Fake modules let the rest of the flow continue. Later calls read
                // _isUacDeniedByUser to route to mocks instead of the client.
                _modules = UacDeniedMockFactory.MockModuleListWhenUACDeniedByUser(modulesToBeLoaded);
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(LdeApiGetItemsToScan));
                LoggerFactory.Trace<LdeApiManager>("Clear the List of Modules", nameof(LdeApiGetItemsToScan));
                // After this, later scans and tools map against an empty list, and the response
                // below is built from nothing.
                _modules.Clear();
            }
            finally
            {
                LoggerFactory.Trace<LdeApiManager>("_modules:" + JsonConvert.SerializeObject(_modules),
                    nameof(LdeApiGetItemsToScan));
                // Orders modules by the index of their lower-cased name in the request, so request
                // entries only match if they are lower case. Unmatched names get -1 and sort
                // first: for a request of [b, a] and modules A, B, C, the keys are 1, 0 and -1,
                // giving C, B, A. List.Sort is unstable, so modules with equal keys may come out
                // in any order.
                _modules.Sort((m1, m2) =>
                    modulesRequestedFromVantage.IndexOf(m1.Name.ToLowerInvariant()) -
                    modulesRequestedFromVantage.IndexOf(m2.Name.ToLowerInvariant()));
                // Mapping runs inside finally, so even after an exception the response is built
                // from whatever _modules holds.
                response = itemsToScanResponseMapper.ModuleToItemsToScanResponse(_modules);
                response.IsUacDenied = _isUacDeniedByUser;
                // The directory is restored before the semaphore is released, so the next holder
                // starts from the captured directory.
                Directory.SetCurrentDirectory(_currentDir);
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Trace<LdeApiManager>("response:" + JsonConvert.SerializeObject(response),
                    nameof(LdeApiGetItemsToScan));
                LoggerFactory.Info<LdeApiManager>("End", nameof(LdeApiGetItemsToScan));
            }
            
            return response;
        }

        /// <summary>
        /// Builds the recovery device list from the modules already loaded by LdeApiGetItemsToScan,
        /// without calling the client. With no modules loaded, it returns an empty response.
        /// </summary>
        public async Task<ItemsToScanResponse> LdeApiGetDevicesRecoverBadSectors()
        {
            LoggerFactory.Info<LdeApiManager>("Start", nameof(LdeApiGetDevicesRecoverBadSectors));
            var itemsToScanResponseMapper = new ItemsToScanResponseMapper();
            var response = new ItemsToScanResponse();
            await _semaphoreToControlEndPointsAccess.WaitAsync();
            
            try
            {
                if (_modules.Any())
                {
                    response = itemsToScanResponseMapper.RecoverBadSectorsModuleToItemsToScanResponse(_modules);
                }
                else
                {
                    LoggerFactory.Trace<LdeApiManager>(
                        "List of modules were not filled by GetItemsToScan method",
                        nameof(LdeApiGetDevicesRecoverBadSectors));
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(LdeApiGetDevicesRecoverBadSectors));
                throw;
            }
            finally
            {
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Trace<LdeApiManager>($"{nameof(response)}:{response}",
                    nameof(LdeApiGetDevicesRecoverBadSectors));
                LoggerFactory.Info<LdeApiManager>("End", nameof(LdeApiGetDevicesRecoverBadSectors));
            }

            return response;
        }

        /// <summary>
        /// Runs a scan for the requested items and returns the final aggregated response. Each
        /// client result goes through ProcessLdeApiScanCallback, which updates the shared
        /// aggregator and passes a progress snapshot to addinCallback. When elevation was denied, a
        /// mock execution feeds the same aggregator with a null callback, so the caller gets no
        /// progress updates, and the response is flagged as fake.
        /// </summary>
        public async Task<DoScanResponse> LdeApiDoScan(DoScanRequest doScanRequest, Action<DoScanResponse> addinCallback)
        {
            LoggerFactory.Info<LdeApiManager>("Start", nameof(LdeApiDoScan));
            LoggerFactory.Trace<LdeApiManager>("doScanRequest: " + JsonConvert.SerializeObject(doScanRequest), nameof(LdeApiDoScan));
            var doRequestMapper = new DoScanRequestMapper();
            var doScanResponseAggregatorMapper = new DoScanResponseAggregatorMapper();
            await _semaphoreToControlEndPointsAccess.WaitAsync();
            DoScanResponseAggregator doScanResponseAggregator;
            try
            {
                // The aggregator starts from the request and is the one object the callbacks
                // mutate; the final response is mapped from it after execution.
                doScanResponseAggregator = doRequestMapper.DoScanRequestToDoScanResponseAggregator(doScanRequest);
                LoggerFactory.Trace<LdeApiManager>("doScanResponseAggregator: " + JsonConvert.SerializeObject(doScanResponseAggregator), nameof(LdeApiDoScan));
                // Selects, from the loaded _modules, the modules that the request names.
                var ldeApiModulesToScan = doScanResponseAggregatorMapper.DoScanResponseAggregatorToListOfModules(doScanResponseAggregator, _modules);
                LoggerFactory.Trace<LdeApiManager>("ldeApiModulesToScan: " + JsonConvert.SerializeObject(ldeApiModulesToScan), nameof(LdeApiDoScan));

                if (_isUacDeniedByUser)
                {
                    // The mock path neither switches the directory nor touches the client; finally
                    // still restores the captured directory.
                    UacDeniedMockFactory.MockExecutionWhenUACDeniedByUser(result =>
                    {
                        ProcessLdeApiScanCallback(result, doScanResponseAggregator, null);
                    }, ldeApiModulesToScan);
                }
                else
                {
                    Directory.SetCurrentDirectory(_ffiDllPath);
                    var logConfig = new LogConfig() { isSaveLog = true };
                    // Turns log saving on for this run; the thermal tool turns it off.
                    _ldeApi.Value.SaveLogHistory(logConfig);
                    // Awaited, so the semaphore stays held and no other guarded operation runs
                    // until the returned task completes.
                    var executionSuccessful = await _ldeApi.Value.StartExecution(result =>
                        {
                            ProcessLdeApiScanCallback(result, doScanResponseAggregator, addinCallback);
                        }, ldeApiModulesToScan);
                    // A false result becomes an exception, which the catch below logs and
                    // rethrows.
                    if (!executionSuccessful)
                    {
                        throw new Exception("Something got wrong with this execution. Check the logs and try again later.");
                    }
                }
                var doScanResponse = doScanResponseAggregatorMapper.DoScanResponseAggregatorToDoScanResponse(doScanResponseAggregator);
                LoggerFactory.Trace<LdeApiManager>("Returning with doScanResponse: " + JsonConvert.SerializeObject(doScanResponse), nameof(LdeApiDoScan));
                // Tells the caller that the results came from the mock rather than from the
                // client.
                doScanResponse.FakeResultSinceUacWasDenied = _isUacDeniedByUser;
                return doScanResponse;
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(LdeApiDoScan));
                throw;
            }
            finally
            {
                Directory.SetCurrentDirectory(_currentDir);
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Info<LdeApiManager>("End", nameof(LdeApiDoScan));
            }
        }
        
        /// <summary>
        /// Returns the start time of the most recent log entry, or null when the history has no
        /// entries.
        /// </summary>
        public async Task<DateTime?> GetLastLogStartTime()
        {
            LoggerFactory.Info<LdeApiManager>("Start", nameof(GetLastLogStartTime));
            await _semaphoreToControlEndPointsAccess.WaitAsync();
            try
            {
                Directory.SetCurrentDirectory(_ffiDllPath);
                // Asking for a single log is enough. FirstOrDefault gives null for an empty
                // history, and the null-conditional below turns that into a null result.
                var logHistoryFilters = new LogHistoryFilters
                {
                    NumberOfLog = 1
                };
                var lastLogHistory = (await _logHistoryService.GetLogHistory(logHistoryFilters)).FirstOrDefault();
                LoggerFactory.Trace<LdeApiManager>("lastLogHistory: " + JsonConvert.SerializeObject(lastLogHistory),
                    nameof(GetLastLogStartTime));
                var lastStartTime = lastLogHistory?.StartTime;
                LoggerFactory.Trace<LdeApiManager>($"Returning with {nameof(lastStartTime)}: {lastStartTime}", nameof(GetLastLogStartTime));
                return lastStartTime;
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", ex, nameof(GetLastLogStartTime));
                throw;
            }
            finally
            {
                Directory.SetCurrentDirectory(_currentDir);
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Info<LdeApiManager>("End", nameof(GetLastLogStartTime));
            }
        }

        /// <summary>
        /// Runs once for each result the execution reports. It folds the result into the
        /// aggregator, maps the aggregator to a fresh response and hands that snapshot to
        /// addinCallback if one was given. Exceptions, including those thrown by addinCallback, are
        /// logged and swallowed, so they do not propagate back into the client's callback.
        /// </summary>
        private void ProcessLdeApiScanCallback(Result result, DoScanResponseAggregator doScanResponseAggregator,
           Action<DoScanResponse> addinCallback)
        {
            try
            {
                LoggerFactory.Info<LdeApiManager>("Start", nameof(ProcessLdeApiScanCallback));
                LoggerFactory.Trace<LdeApiManager>(
                    "result: " + JsonConvert.SerializeObject(result) + ", doScanResponseAggregator: " +
                    JsonConvert.SerializeObject(doScanResponseAggregator),
                    nameof(ProcessLdeApiScanCallback));
                var doScanResultMapper = new ResultMapper(new DateTimeWrapper());
                // Mutates the shared aggregator in place, so results accumulate across callbacks
                // and into LdeApiDoScan's final mapping.
                doScanResultMapper.ResultToDoScanResponseAggregator(doScanResponseAggregator, result);
                var doScanResponseAggregatorMapper = new DoScanResponseAggregatorMapper();
                var doScanResponse =
                    doScanResponseAggregatorMapper.DoScanResponseAggregatorToDoScanResponse(doScanResponseAggregator);
                doScanResponse.TestExecutionStarted = doScanResponseAggregator.TestExecutionStarted;
                LoggerFactory.Trace<LdeApiManager>("doScanResponse: " + JsonConvert.SerializeObject(doScanResponse), nameof(ProcessLdeApiScanCallback));
                // addinCallback is null when this is called from the mock path in LdeApiDoScan, so
                // no snapshot is delivered there.
                addinCallback?.Invoke(doScanResponse);
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(ProcessLdeApiScanCallback));
            }
            finally
            {
                LoggerFactory.Info<LdeApiManager>("End", nameof(ProcessLdeApiScanCallback));
            }
        }

        /// <summary>
        /// Synchronous and not guarded by the semaphore, so it can run while LdeApiDoScan holds the
        /// semaphore during StartExecution. It aborts every execution in the client. When elevation
        /// was denied there is no real execution, so it returns early, and finally still restores
        /// the directory.
        /// </summary>
        public void LdeApiCancelScan()
        {
            LoggerFactory.Info<LdeApiManager>("Start", "LdeApiCancelScan");
            try
            {
                Directory.SetCurrentDirectory(_ffiDllPath);
                
                if (_isUacDeniedByUser)
                {
                    LoggerFactory.Info<LdeApiManager>("UAC denied. Skipping cancel scan process", "LdeApiCancelScan");
                    return;
                }

                _ldeApi.Value.AbortAllExecuteDiagnostics();
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, "LdeApiCancelScan");
                throw;
            }
            finally
            {
                Directory.SetCurrentDirectory(_currentDir);
                LoggerFactory.Info<LdeApiManager>("End", "LdeApiCancelScan");
            }
        }

        /// <summary>
        /// Runs bad-sector recovery on the storage modules that the request selects from _modules
        /// and returns the aggregated response. Each result goes through ProcessToolResult, which
        /// updates the aggregator and sends a snapshot to the recoverBadSectorsResponse callback.
        /// Log saving is on for this run.
        /// </summary>
        public async Task<DoRecoverBadSectorsResponse> LdeApiDoRecoverBadSectors(RecoverBadSectorsRequest recoverBadSectorsRequest, 
            Action<DoRecoverBadSectorsResponse> recoverBadSectorsResponse)
        {
            LoggerFactory.Info<LdeApiManager>("Start", nameof(LdeApiDoRecoverBadSectors));
            LoggerFactory.Trace<LdeApiManager>("recoverBadSectorsRequest: " + JsonConvert.SerializeObject(recoverBadSectorsRequest),
                nameof(LdeApiDoRecoverBadSectors));
            var doRecoverBadSectorsMapper = new DoRecoverBadSectorsMapper();
            await _semaphoreToControlEndPointsAccess.WaitAsync();
            try
            {
                var doRecoverBadSectorsResponseAggregator =
                    doRecoverBadSectorsMapper.RecoverBadSectorsRequestToRecoverBadSectorsResponseAggregator(recoverBadSectorsRequest);
                LoggerFactory.Trace<LdeApiManager>("doRecoverBadSectorsResponseAggregator: " +
                    JsonConvert.SerializeObject(doRecoverBadSectorsResponseAggregator), nameof(LdeApiDoRecoverBadSectors));
                var ldeApiModulesToRecoverBadSectors =
                    doRecoverBadSectorsMapper.RecoverBadSectorsRequestToStorageModuleList(recoverBadSectorsRequest, _modules);
                LoggerFactory.Trace<LdeApiManager>(
                    "ldeApiModulesToRecoverBadSectors: " + JsonConvert.SerializeObject(ldeApiModulesToRecoverBadSectors),
                    nameof(LdeApiDoRecoverBadSectors));
                var logConfig = new LogConfig { isSaveLog = true };
                _ldeApi.Value.SaveLogHistory(logConfig);
                // The semaphore stays held until this task completes; a false result is turned
                // into an exception below.
                var executionSuccessful = await _ldeApi.Value.StartExecution(result =>
                    {
                        ProcessToolResult(result, doRecoverBadSectorsResponseAggregator, recoverBadSectorsResponse);
                    }, ldeApiModulesToRecoverBadSectors, true);
                if (!executionSuccessful)
                {
                    throw new Exception("Something got wrong with this execution. Check the logs and try again later.");
                }

                return doRecoverBadSectorsMapper.MappingAggregatorToDoRecoverBadSectorsResponse(
                    doRecoverBadSectorsResponseAggregator);
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(LdeApiDoRecoverBadSectors));
                throw;
            }
            finally
            {
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Info<LdeApiManager>("End", nameof(LdeApiDoRecoverBadSectors));
            }
        }

        /// <summary>
        /// Returns the previous results for the scan identified by lastScanDate. The date is parsed
        /// into a start time, log history is filtered by it and only the first matching entry is
        /// mapped. A null or empty date returns an empty result without waiting on the semaphore.
        /// </summary>
        public async Task<PreviousResults> LdeApiGetPreviousResults(string lastScanDate)
        {
            LoggerFactory.Info<LdeApiManager>("Start", nameof(LdeApiGetPreviousResults));
            LoggerFactory.Trace<LdeApiManager>("lastScanDate:" + lastScanDate, nameof(LdeApiGetPreviousResults));
            
            if (string.IsNullOrEmpty(lastScanDate))
            {
                LoggerFactory.Trace<LdeApiManager>("Last scan date is null or empty.", nameof(LdeApiGetPreviousResults));
                return new PreviousResults();
            }
            
            var getPreviousResultsMapper = new GetPreviousResultsMapper();
            var previousResultsResponse = new PreviousResults();
            await _semaphoreToControlEndPointsAccess.WaitAsync();
            try
            {
                Directory.SetCurrentDirectory(_ffiDllPath);
                var startTime = GetStartTimeFromLastScanDate(lastScanDate);
                var logHistoryFilters = new LogHistoryFilters
                {
                    StartTime = startTime
                };
                var logHistory = await _logHistoryService.GetLogHistory(logHistoryFilters);
                // Only null is checked here. An empty sequence reaches the mapper as the null that
                // FirstOrDefault yields.
                if (logHistory == null)
                {
                    LoggerFactory.Trace<LdeApiManager>("Log history is empty.", nameof(LdeApiGetPreviousResults));
                    return previousResultsResponse;
                }
                LoggerFactory.Trace<LdeApiManager>("logHistory:" + JsonConvert.SerializeObject(logHistory),
                    nameof(LdeApiGetPreviousResults));
                previousResultsResponse = getPreviousResultsMapper.MapLdeApiLogHistoryToPreviousResults(logHistory.FirstOrDefault());
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(LdeApiGetPreviousResults));
                throw;
            }
            finally
            {
                Directory.SetCurrentDirectory(_currentDir);
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Trace<LdeApiManager>("previousResultsResponse:" +
                                                   JsonConvert.SerializeObject(previousResultsResponse),
                    nameof(LdeApiGetPreviousResults));
                LoggerFactory.Info<LdeApiManager>("End", nameof(LdeApiGetPreviousResults));
            }

            return previousResultsResponse;
        }

        /// <summary>
        /// Asks the service for numberOfLogs entries of scan history and maps each one into a
        /// PreviousResults, in the order the service returns them.
        /// </summary>
        public async Task<List<PreviousResults>> LdeApiGetMultiplePreviousResults(int numberOfLogs)
        {
            LoggerFactory.Info<LdeApiManager>("Start", nameof(LdeApiGetMultiplePreviousResults));
            LoggerFactory.Trace<LdeApiManager>($"{nameof(numberOfLogs)}:{numberOfLogs}", nameof(LdeApiGetMultiplePreviousResults));
            
            var previousResultsList = new List<PreviousResults>();
            var getPreviousResultsMapper = new GetPreviousResultsMapper();
            await _semaphoreToControlEndPointsAccess.WaitAsync();
            try
            {
                Directory.SetCurrentDirectory(_ffiDllPath);
                
                var logHistoryFilters = new LogHistoryFilters
                {
                    NumberOfLog = numberOfLogs
                };
                var logHistories = await _logHistoryService.GetLogHistoryFromScanDate(logHistoryFilters);
                if (logHistories == null)
                {
                    LoggerFactory.Trace<LdeApiManager>("Log history is empty.", nameof(LdeApiGetMultiplePreviousResults));
                    // Callers get one empty entry when the history is null. An empty list
                    // therefore means the service returned an empty collection, not null.
                    previousResultsList.Add(new PreviousResults());
                    return previousResultsList;
                }
                
                LoggerFactory.Trace<LdeApiManager>("logHistory:" + JsonConvert.SerializeObject(logHistories),
                    nameof(LdeApiGetMultiplePreviousResults));
                foreach (var singleLogHistory in logHistories)
                {
                    var singlePreviousResult = getPreviousResultsMapper.MapLdeApiLogHistoryToPreviousResults(singleLogHistory);
                    previousResultsList.Add(singlePreviousResult);
                }
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(LdeApiGetMultiplePreviousResults));
                throw;
            }
            finally
            {
                Directory.SetCurrentDirectory(_currentDir);
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Trace<LdeApiManager>("previousResultsList:" +
                                                   JsonConvert.SerializeObject(previousResultsList),
                    nameof(LdeApiGetMultiplePreviousResults));
                LoggerFactory.Info<LdeApiManager>("End", nameof(LdeApiGetMultiplePreviousResults));
            }

            return previousResultsList;
        }

        /// <summary>
        /// Returns the scan log of the first log entry that matches the start time parsed from
        /// lastScanDate. An empty date, or no matching entry, returns an empty ScanLog.
        /// </summary>
        public async Task<ScanLog> LdeApiGetScanLog(string lastScanDate)
        {
            LoggerFactory.Info<LdeApiManager>("Start", nameof(LdeApiGetScanLog));
            LoggerFactory.Trace<LdeApiManager>("lastScanDate:" + lastScanDate, nameof(LdeApiGetScanLog));
            var getScanlogMapper = new GetScanLogMapper();
            var response = new ScanLog();
            // Created before the empty-date check, but only filled in once the semaphore is held.
            var logHistoryFilters = new LogHistoryFilters();
            if (string.IsNullOrEmpty(lastScanDate))
            {
                LoggerFactory.Info<LdeApiManager>("Last scan date is empty.", nameof(LdeApiGetScanLog));
                return response;
            }
            
            await _semaphoreToControlEndPointsAccess.WaitAsync();
            try
            {
                Directory.SetCurrentDirectory(_ffiDllPath);
                logHistoryFilters.StartTime = GetStartTimeFromLastScanDate(lastScanDate);
                var logHistory = (await _logHistoryService.GetLogHistory(logHistoryFilters)).FirstOrDefault();
                if (logHistory == null)
                {
                    LoggerFactory.Info<LdeApiManager>(
                        "Made the GetLogHistory method call of the _ldeApi and returned null the log history object.",
                        nameof(LdeApiGetScanLog));
                    return response;
                }

                response = getScanlogMapper.LogHistoryToScanLog(logHistory);
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(LdeApiGetScanLog));
                throw;
            }
            finally
            {
                Directory.SetCurrentDirectory(_currentDir);
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Trace<LdeApiManager>("response:" + JsonConvert.SerializeObject(response),
                    nameof(LdeApiGetScanLog));
                LoggerFactory.Info<LdeApiManager>("End", nameof(LdeApiGetScanLog));
            }

            return response;
        }
        
        /// <summary>
        /// Reports whether the client is busy. It returns false when the Lazy is missing or the
        /// main component is down, and otherwise true if any of the module, device, test, tool,
        /// execution or log-history running flags is set. It does not take the semaphore, so it can
        /// be polled while a guarded operation runs, and reading Value creates the client if none
        /// exists yet.
        /// </summary>
        public async Task<bool> LdeApiGetStatus()
        {
            LoggerFactory.Info<LdeApiManager>("Start", nameof(LdeApiGetStatus));
            var response = false;
            try
            {
                if (_ldeApi == null)
                {
                    LoggerFactory.Error<LdeApiManager>("LdeApi object not initialized.", nameof(LdeApiGetStatus));
                    return await Task.FromResult(false);
                }
                Directory.SetCurrentDirectory(_ffiDllPath);
                var status = _ldeApi.Value.GetStatus();
                
                if (!status.IsLsdkUp)
                {
                    LoggerFactory.Error<LdeApiManager>(
                        "The main component of Lsdk is unexpectedly down. Check LdeApi.dll and its dependencies.", 
                        nameof(LdeApiGetStatus));
                    return await Task.FromResult(false);
                }
                
                LoggerFactory.Info<LdeApiManager>($"LdeApi Status contents:{status}", nameof(LdeApiGetStatus));
                response = status.IsModuleRunning || status.IsDeviceRunning || status.IsTestRunning
                    || status.IsToolRunning || status.IsExecutionRunning || status.IsLogHistoryRunning;
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(LdeApiGetStatus));
                throw;
            }
            finally
            {
                Directory.SetCurrentDirectory(_currentDir);
                LoggerFactory.Trace<LdeApiManager>($"{nameof(response)}:{response}", nameof(LdeApiGetStatus));
                LoggerFactory.Info<LdeApiManager>("End", nameof(LdeApiGetStatus));
            }

            return await Task.FromResult(response);
        }

        /// <summary>
        /// Parses the part before the first ';' with the date format constant; for "A;B" only "A"
        /// is parsed. Split always returns at least one element, so index 0 exists even when the
        /// string has no ';'.
        /// </summary>
        private DateTime GetStartTimeFromLastScanDate(string lastScanDate)
        {
            return lastScanDate.Split(';')[0].ToDateTime(MapperConstants.ISO_8601_DATE_FORMAT_WITHOUT_SEPARATOR);
        }

        /// <summary>
        /// Runs once for each result of the recovery execution. A result with a blank DeviceId
        /// leaves the aggregator unchanged, but a response is still mapped and sent to the
        /// callback, so the caller receives a snapshot for every result. Exceptions are logged and
        /// swallowed.
        /// </summary>
        private void ProcessToolResult(Result result, DoRecoverBadSectorsResponseAggregator doRecoverBadSectorsResponseAggregator, 
            Action<DoRecoverBadSectorsResponse> recoverBadSectorsResponse)
        {
            try
            {
                LoggerFactory.Info<LdeApiManager>("Start", nameof(ProcessToolResult));
                LoggerFactory.Trace<LdeApiManager>(
                    "result: " + JsonConvert.SerializeObject(result) + ", doRecoverBadSectorsResponseAggregator: " +
                    JsonConvert.SerializeObject(doRecoverBadSectorsResponseAggregator),
                    nameof(ProcessToolResult));
                var doRecoverBadSectorsMapper = new DoRecoverBadSectorsMapper();
                if (!string.IsNullOrWhiteSpace(result.DeviceId))
                {
                    doRecoverBadSectorsMapper.ResultToRecoverBadSectorsResponseAggregator(
                        doRecoverBadSectorsResponseAggregator, result);
                }

                var doRecoverBadSectorsResponse =
                    doRecoverBadSectorsMapper.MappingAggregatorToDoRecoverBadSectorsResponse(doRecoverBadSectorsResponseAggregator);
                LoggerFactory.Trace<LdeApiManager>("doRecoverBadSectorsResponse: " + JsonConvert.SerializeObject(doRecoverBadSectorsResponse),
                    nameof(ProcessToolResult));
                // Null-conditional, so a null callback just skips the notification.
                recoverBadSectorsResponse?.Invoke(doRecoverBadSectorsResponse);
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(ProcessToolResult));
            }
            finally
            {
                LoggerFactory.Info<LdeApiManager>("End", nameof(ProcessToolResult));
            }
        }

        /// <summary>
        /// Passed to the client as its UAC status callback. It converts the status to a label and
        /// sends it as a metric; the label is the only argument that varies. A status other than
        /// NA, Allowed and Denied is not in the dictionary, so the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private static void RecordLdeApiUacMetrics(UacStatus uacStatus)
        {
            var uacStatusConvert = new Dictionary<UacStatus, string>()
            {
                { UacStatus.NA, "N/A" },
                { UacStatus.Allowed, "Allowed" },
                { UacStatus.Denied, "Denied" }
            };
            var metricsHandler = new MetricsRecorder();
            metricsHandler.SendTaskActionMetricsData("LdeApiServer.UAC.Status", uacStatusConvert[uacStatus], "1", null, "0");
        }
        
        /// <summary>
        /// Maps the scan request to modules the same way LdeApiDoScan does, then asks the client
        /// for the estimated execution time. When elevation was denied, it returns an empty model
        /// without calling the client or switching the directory.
        /// </summary>
        public async Task<EstimatedTimeModel> GetEstimatedTimes(DoScanRequest doScanRequest)
        {
            var estimatedTimeMapper = new EstimatedTimeMapper();
            var doRequestMapper = new DoScanRequestMapper();
            var doScanResponseAggregatorMapper = new DoScanResponseAggregatorMapper();
            LoggerFactory.Info<LdeApiManager>("Start", nameof(GetEstimatedTimes));
            LoggerFactory.Trace<LdeApiManager>("doScanRequest: " + JsonConvert.SerializeObject(doScanRequest), nameof(GetEstimatedTimes));
            await _semaphoreToControlEndPointsAccess.WaitAsync();
            try
            {
                if (_isUacDeniedByUser)
                {
                    return new EstimatedTimeModel();
                }
                var doScanResponseAggregator = doRequestMapper.DoScanRequestToDoScanResponseAggregator(doScanRequest);
                LoggerFactory.Trace<LdeApiManager>("doScanResponseAggregator: " + JsonConvert.SerializeObject(doScanResponseAggregator), nameof(GetEstimatedTimes));
                var ldeApiModulesToScan = doScanResponseAggregatorMapper.DoScanResponseAggregatorToListOfModules(doScanResponseAggregator, _modules);
                LoggerFactory.Trace<LdeApiManager>("ldeApiModulesToScan: " + JsonConvert.SerializeObject(ldeApiModulesToScan), nameof(GetEstimatedTimes));
                Directory.SetCurrentDirectory(_ffiDllPath);
                var ldeApiEstimatedExecTime = await _ldeApi.Value.GetEstimatedExecutionTime(ldeApiModulesToScan);
                var estimatedTimes = estimatedTimeMapper.MapLdeApiEstimatedExecutionTimeToEstimatedTime(ldeApiEstimatedExecTime);
                LoggerFactory.Trace<LdeApiManager>($"Returning with {nameof(estimatedTimes)}: {estimatedTimes}", nameof(GetEstimatedTimes));
                return estimatedTimes;
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(GetEstimatedTimes));
                throw;
            }
            finally
            {
                Directory.SetCurrentDirectory(_currentDir);
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Info<LdeApiManager>("End", nameof(GetEstimatedTimes));
            }
        }
        
        /// <summary>
        /// Switches the server mode and rebuilds the client. An optional new mode is stored in
        /// ServerInitMode first, so the replacement Lazy builds its client with that mode and its
        /// log directory. If the mode change or Dispose throws, the exception is only logged and
        /// the old Lazy stays in place; _modules and _isUacDeniedByUser carry over unchanged.
        /// </summary>
        public async Task ChangeServerMode(ServerInitMode? nextExecutionMode = null)
        {
            LoggerFactory.Info<LdeApiManager>("Start", nameof(ChangeServerMode));
            LoggerFactory.Trace<LdeApiManager>($"{nameof(nextExecutionMode)}: {nextExecutionMode}", nameof(ChangeServerMode));
            try
            {
                await _semaphoreToControlEndPointsAccess.WaitAsync();
                
                if (nextExecutionMode != null)
                {
                    ServerInitMode = nextExecutionMode.Value;
                }

                // Reading Value here builds a client if none exists yet, and that client is
                // disposed right after.
                _ldeApi.Value.ChangeServerMode();
                LoggerFactory.Info<LdeApiManager>("Finalize ldeapi server", nameof(ChangeServerMode));
                _ldeApi.Value.Dispose();
                LoggerFactory.Info<LdeApiManager>("Dispose ldeapi value", nameof(ChangeServerMode));
                // The new Lazy defers creation, so the next access to Value runs
                // LdeApiClientFactory with the updated ServerInitMode.
                _ldeApi = new Lazy<LdeApiClient>(LdeApiClientFactory);
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(ChangeServerMode));
            }
            finally
            {
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Info<LdeApiManager>("End", nameof(ChangeServerMode));
            }
        }
        
        /// <summary>
        /// Passes the settings for the given theme to the client. A later call to
        /// LdeApiGetItemsToScan resets the theme to light after it loads modules.
        /// </summary>
        public async Task UpdateWidgetSettings(string theme)
        {
            await _semaphoreToControlEndPointsAccess.WaitAsync();
            try
            {
                Directory.SetCurrentDirectory(_ffiDllPath);
                _ldeApi.Value.UpdateWidgetsSettings(LdeWidgetSettings.GetModuleSettings(theme));
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(UpdateWidgetSettings));
                throw;
            }
            finally
            {
                Directory.SetCurrentDirectory(_currentDir);
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Info<LdeApiManager>("End", nameof(UpdateWidgetSettings));
            }
        }
        
        /// <summary>
        /// Runs the thermal tool on the modules the request selects from _modules, with log saving
        /// off. Each result updates the aggregator, and the response mapped inside the callback is
        /// only logged because this method takes no progress callback. The returned response is
        /// mapped from the aggregator once the execution succeeds.
        /// </summary>
        public async Task<DoThermalToolResponse> DoExecutionThermalTool(DoThermalToolRequest toolRequest)
        {
            LoggerFactory.Info<LdeApiManager>("Start", nameof(DoExecutionThermalTool));
            LoggerFactory.Trace<LdeApiManager>("toolRequest: " + JsonConvert.SerializeObject(toolRequest), nameof(DoExecutionThermalTool));
            var toolMapper = new ThermalToolMapper();
            await _semaphoreToControlEndPointsAccess.WaitAsync();
            try
            {
                var ldeApiModulesToExecute = toolMapper.ThermalToolRequestToModuleList(toolRequest, _modules);
                LoggerFactory.Trace<LdeApiManager>("ldeApiModulesToExecute: " + JsonConvert.SerializeObject(ldeApiModulesToExecute), nameof(DoExecutionThermalTool));
                var toolResponseAggregator = toolMapper.CreateResponseAggregator(toolRequest, ldeApiModulesToExecute);
                
                var logConfig = new LogConfig { isSaveLog = false };
                _ldeApi.Value.SaveLogHistory(logConfig);
                var executionSuccessful = await _ldeApi.Value.StartExecution(result =>
                {
                    try
                    {
                        LoggerFactory.Info<LdeApiManager>("Tool callback received", nameof(DoExecutionThermalTool));
                        LoggerFactory.Trace<LdeApiManager>("result: " + JsonConvert.SerializeObject(result), nameof(DoExecutionThermalTool));
                        // Mutates the aggregator that the final mapping below reads. Exceptions
                        // are caught here, so a result that fails to map does not escape into the
                        // client.
                        toolMapper.ResultToThermalToolResponseAggregator(toolResponseAggregator, result);
                        var response = toolMapper.AggregatorToThermalToolResponse(toolResponseAggregator);
                        LoggerFactory.Trace<LdeApiManager>("response: " + JsonConvert.SerializeObject(response), nameof(DoExecutionThermalTool));
                    }
                    catch (Exception e)
                    {
                        LoggerFactory.Error<LdeApiManager>("Exception in tool callback", e, nameof(DoExecutionThermalTool));
                    }
                }, ldeApiModulesToExecute, true);
                if (!executionSuccessful)
                {
                    throw new Exception("Something went wrong with the tool execution. Check the logs and try again later.");
                }
                // Mapped again after StartExecution completes, so the return value reflects the
                // results folded into the aggregator by that point.
                var finalResponse = toolMapper.AggregatorToThermalToolResponse(toolResponseAggregator);
                LoggerFactory.Trace<LdeApiManager>("Returning with finalResponse: " + JsonConvert.SerializeObject(finalResponse), nameof(DoExecutionThermalTool));
                return finalResponse;
            }
            catch (Exception e)
            {
                LoggerFactory.Error<LdeApiManager>("Exception", e, nameof(DoExecutionThermalTool));
                throw;
            }
            finally
            {
                _semaphoreToControlEndPointsAccess.Release();
                LoggerFactory.Info<LdeApiManager>("End", nameof(DoExecutionThermalTool));
            }
        }
    }
}
