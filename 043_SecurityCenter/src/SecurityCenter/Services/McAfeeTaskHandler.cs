using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using McAfeeSdkApi;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using McAfeeSdkApi.McAfeeModels;
using SecurityCenter.Services.SecurityCenterProducts;

namespace SecurityCenter.Services
{
    public class McAfeeTaskHandler
    {
        /// <summary>
        /// Set in the static constructor. While false, every SDK call is skipped and answered with
        /// E_FAIL.
        /// </summary>
        static bool sdkTrusted = false;
        static bool registered = false;
        /// <summary>
        /// Phase 1 calls, phase 2 recovery and every worker restart can set this again through
        /// InitializeService.
        /// </summary>
        static bool initiallized = false;
        static ManualResetEvent manualResetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Shared by the worker and CallMcAfeeApiInSequence. Items stay here until the worker takes
        /// them.
        /// </summary>
        public static EventDrivenQueue<McAfeeRequest> Queue = new EventDrivenQueue<McAfeeRequest>();
        private static Thread McAfeeThread;
        private static ThreadStart workerBody;
        /// <summary>
        /// Guards workerRunning and the decision to start a worker, so the stopping worker and an
        /// enqueuer cannot both miss starting one or both start one.
        /// </summary>
        private static readonly object workerLock = new object();
        private static bool workerRunning = false;
        // Track the current process message.
        private static McAfeeRequest currentProcessMessage = null;
        /// <summary>
        /// Status strings appended by InitializeService. They are read under the list's own lock
        /// when building responses.
        /// </summary>
        private static List<string> ServiceStatusHistory = new List<string>();

        // This key exists for both VKP and NVKP.
        const string McAfeeDashboardRefCountRegisteryKey = @"SOFTWARE\McAfeeDashboard\RefCount";
        // This is the AppId being used when calling API, same for VKP and NVKP.
        const string AppId = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        static string McAfeeDashboardServiceKey = @"SOFTWARE\McAfeeDashboard";
        /// <summary>
        /// Registry value under McAfeeDashboardServiceKey that IsServiceVersionMatch compares with
        /// MultiThreadSupportedVersion.
        /// </summary>
        static string McAfeeDashboardServiceVersion = "Version";
        /// <summary>
        /// McAfee AMHelperService with version 2.1.218.1 supports multiple threads.
        /// So msft client can call the McAfee API concurrently with AMHelperService version 2.1.218.1. 
        /// </summary>
        static string MultiThreadSupportedVersion = "2.1.218.1";

        /// <summary>
        /// Runs once before first use: it checks the SDK hash, initializes the service and starts
        /// the first worker. workerRunning is set before Start so the first enqueuer does not spawn
        /// a second thread.
        /// </summary>
        static McAfeeTaskHandler()
        {
            sdkTrusted = McAfeeSdkNative.CheckIfSdkHashCorrect();
            initiallized = InitializeService();

            workerBody = () =>
            {
                // Loops while TryDequeue yields an item within the given wait. A wait that ends
                // with an empty queue ends the loop.
                while (Queue.TryDequeue(out var item, waitInSecond: 3000))
                {
                    // Recorded so CallMcAfeeApiInSequence can give a duplicate request the same
                    // task while this one runs. The field keeps the last item after it finishes.
                    currentProcessMessage = item;
                    var result = CallMcAfeeApi(item.Type, item.param);
                    // Completes the task that every caller merged into this request is awaiting.
                    item.CallAction.SetResult(result);
                }

                // Idle shutdown unregisters the service, which is why a restarted worker
                // initializes it again before taking requests.
                CallMcAfeeApi(McAfeeCallType.UnregisterMcAfeeService);
                // workerRunning is cleared and the queue checked under the same lock that
                // enqueuers take after Enqueue. So either this check sees the new item or the
                // enqueuer sees workerRunning false, and no request is left without a worker.
                lock (workerLock)
                {
                    workerRunning = false;
                    // A request queued while this worker was stopping gets a new worker.
                    if (Queue.GetQueue().Any())
                    {
                        RestartWorker();
                    }
                }
            };
            McAfeeThread = new Thread(workerBody);
            workerRunning = true;
            McAfeeThread.Start();
        }

        /// <summary>
        /// Runs one SDK call on the current thread. ret starts at E_FAIL, so any branch that skips
        /// the SDK call reports failure.
        /// </summary>
        private static McAfeeResponse CallMcAfeeApi(McAfeeCallType requestType, string param = "")
        {
            HRESULT ret = HRESULT.E_FAIL;
            string result = "";
            string errorMessage = "";
            if (sdkTrusted)
            {
                switch (requestType)
                {
                    case McAfeeCallType.GetMcAfeeProtectionStatusPhase1:
                        // Phase 1 runs even when the service is not initialized. Afterwards it
                        // retries initialization so a later phase 2 call can proceed.
                        ret = McAfeeSdkNative.GetMcAfeeProtectionStatusPhase1(ref result);
                        LogUtil.Logger.Log(LogUtil.Logger.Level.Verbose, $"McAfee Phase 1 result: {result}");
                        if (!initiallized)
                        {
                            initiallized = InitializeService();
                        }
                        break;
                    case McAfeeCallType.GetMcAfeeProtectionStatusPhase2:
                        // Without initialization, phase 2 is skipped and the response carries
                        // E_FAIL with an empty result.
                        if (initiallized)
                        {
                            ret = McAfeeSdkNative.GetMcAfeeProtectionStatusPhase2(ref result);
                            if (!string.IsNullOrEmpty(result))
                            {
                                // Example: a result lacking SVCRunning ="1" triggers one
                                // reinitialization and one repeat call, whose HRESULT and result
                                // replace the first.
                                if (!result.Contains("SVCRunning =\"1\""))
                                {
                                    // It's observed that no-reinitialization will cause some phase 2 calls fail with no SVCRunning set or reset.
                                    initiallized = InitializeService();
                                    Logger.Log(Logger.Level.Warning, $"Reinitialize when McAfee service change to not running. Service initialized? {initiallized}");
                                    ret = McAfeeSdkNative.GetMcAfeeProtectionStatusPhase2(ref result);
                                }
                            }
                            Logger.Log(Logger.Level.Verbose, $"McAfee Phase 2 result: {result}");
                        }
                        else
                        {
                            Logger.Log(Logger.Level.Warning, $"Won't call phase 2 API for service not ready.");
                        }
                        break;
                    case McAfeeCallType.OpenWssInContext:
                        // CapabilityCheck writes its own HRESULT into ret. S_OK with a false
                        // result means the capability was reported unavailable; any other HRESULT
                        // means the check itself failed.
                        if (CapabilityCheck(requestType, ref ret))
                        {
                            ret = McAfeeSdkNative.OpenWSSInContextCall(param);
                        }
                        else
                        {
                            errorMessage = ret == HRESULT.S_OK ? "CapabilityCheck false" : $"CapabilityCheck failed with {ret}";
                            // Either way the caller sees E_UNEXPECTED, with the reason in
                            // errorMessage.
                            ret = HRESULT.E_UNEXPECTED;
                            Logger.Log(Logger.Level.Warning, $"Won't call ${requestType} API for {errorMessage}.");
                        }
                        break;
                    case McAfeeCallType.LaunchMcAfeeBuy:
                        if (CapabilityCheck(requestType, ref ret))
                        {
                            ret = McAfeeSdkNative.LaunchMcAfeeBuyCall();
                        }
                        else
                        {
                            errorMessage = ret == HRESULT.S_OK ? "CapabilityCheck false" : $"CapabilityCheck failed with {ret}";
                            ret = HRESULT.E_UNEXPECTED;
                            Logger.Log(Logger.Level.Warning, $"Won't call ${requestType} API for {errorMessage}.");
                        }
                        break;
                    case McAfeeCallType.UnregisterMcAfeeService:
                        // Uninitialize comes before unregister, and only the unregister HRESULT is
                        // returned.
                        McAfeeSdkNative.UnInitializeService();
                        ret = McAfeeSdkNative.UnRegisterMcAfeeService();
                        break;
                    default:
                        // An unknown type leaves ret at E_FAIL.
                        LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"McAfeeTaskHandler unknonw task, task type: {requestType}");
                        break;
                }
            }
            else
            {
                // intentionally set to E_FAIL, as Control Center don't rely on error code to determine error type and this value is the safe one.
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"Won't call {requestType} API as sdk not trusted.");
                errorMessage = "McAfeeSDK Not Trusted.";
            }

            string statusString;
            lock (ServiceStatusHistory)
            {
                statusString = string.Join(", ", ServiceStatusHistory);
            }

            // Always report service status on McAfee API call failure.
            if (ret != HRESULT.S_OK && string.IsNullOrEmpty(errorMessage))
            {
                errorMessage = statusString;
            }

            var response = new McAfeeResponse(ret, result, errorMessage);
            Logger.Log(Logger.Level.Info, $"McAfee Service Status: {statusString}");
            return response;
        }

        public static Task<McAfeeResponse> SendMcAfeeRequest(McAfeeCallType requestType, string parameter = "")
        {
            if (IsMcAfeeDashboardServiceInstalled() && IsServiceVersionMatch())
            {
                if (requestType == McAfeeCallType.LaunchMcAfeeBuy || requestType == McAfeeCallType.OpenWssInContext)
                {
                    return CallMcAfeeApiInParallel(requestType, parameter);
                }
            }

            return CallMcAfeeApiInSequence(requestType, parameter);
        }

        /// <summary>
        /// C# task will use the shared thread pool.
        /// Shared thread pool threads calldDirectiveU through AMHelperService api without issue.
        /// </summary>
        /// <param name="requestType"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private static Task<McAfeeResponse> CallMcAfeeApiInParallel(McAfeeCallType requestType, string parameter)
        {
            // Nothing is queued or merged here, so concurrent identical requests each make their
            // own SDK call.
            return Task.Run(() =>
            {
                return CallMcAfeeApi(requestType, parameter);
            });
        }

        /// <summary>
        /// Dedicated thread to call McAfee API by just in case problem will happen again if spawned thread as the exception didn't not happen in spawned thread.
        /// Will use dedicated thread to call AMHelperService api unless AMHelperService old version exists.
        /// </summary>
        /// <param name="requestType"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private static Task<McAfeeResponse> CallMcAfeeApiInSequence(McAfeeCallType requestType, string parameter)
        {
            // Takes a snapshot of the queue. A pending request with the same type and parameter is
            // shared instead of queuing a duplicate.
            var queuedRequest = Array.Find<McAfeeRequest>(Queue.GetQueue().ToArray(), (x) => x.Type == requestType && x.param == parameter);
            if (queuedRequest != null && queuedRequest.CallAction != null && !queuedRequest.CallAction.Task.IsCompleted)
            {
                Logger.Log(Logger.Level.Info, $"Use existed request for current request, type:{requestType}, parameter: {parameter}");
                return queuedRequest.CallAction.Task;
            }

            // The IsCompleted check stops a finished currentProcessMessage, which the worker
            // leaves in place, from being reused.
            if (currentProcessMessage != null &&
                currentProcessMessage.Type == requestType &&
                currentProcessMessage.param == parameter &&
                currentProcessMessage.CallAction != null &&
                !currentProcessMessage.CallAction.Task.IsCompleted)
            {
                Logger.Log(Logger.Level.Info, $"Use processing request for current request, type:{requestType}, parameter: {parameter}");
                return currentProcessMessage.CallAction.Task;
            }

            // The worker completes this source with SetResult when it processes the request.
            TaskCompletionSource<McAfeeResponse> tcs = new TaskCompletionSource<McAfeeResponse>();
            Queue.Enqueue(new McAfeeRequest()
            {
                Type = requestType,
                param = parameter,
                CallAction = tcs
            });
            // Enqueue happens before the lock is taken, which pairs with the worker's queue check
            // under the same lock.
            lock (workerLock)
            {
                if (!workerRunning)
                {
                    RestartWorker();
                }
            }
            return tcs.Task;
        }


        /// <summary>
        /// Initialize the Mc Afee Service, to register it if needed.
        /// </summary>
        /// <returns></returns>
        private static bool InitializeService()
        {
            // Tries InitializeService first and registers only if that fails, then initializes
            // again. Example: a failed first init, then a successful register and init, append
            // RegisterSuccess and then InitializeSuccess.
            bool bRet = false;

            if (sdkTrusted)
            {
                var ret = McAfeeSdkNative.InitializeService();
                bRet = (ret == HRESULT.S_OK ? true : false);

                if (!bRet)
                {
                    ret = McAfeeSdkNative.RegisterMcAfeeService();
                    // Stored in the static registered field. A failed register skips the second
                    // initialize and records the HRESULT after the status name.
                    registered = ret == HRESULT.S_OK ? true : false;

                    if (registered)
                    {
                        AddServiceStatus(McAfeeServiceStatusEnum.RegisterSuccess.ToString());
                        ret = McAfeeSdkNative.InitializeService();
                        bRet = ret == HRESULT.S_OK ? true : false;

                        if (ret == HRESULT.S_OK)
                        {
                            bRet = true;
                            AddServiceStatus(McAfeeServiceStatusEnum.InitializeSuccess.ToString());
                        }
                        else
                        {
                            AddServiceStatus(McAfeeServiceStatusEnum.InitFailForInternalError.ToString() + $"-{ret}");
                        }
                    }
                    else
                    {
                        AddServiceStatus(McAfeeServiceStatusEnum.RegisterFailForInternalError.ToString() + $"-{ret}");
                    }
                }
                else
                {
                    AddServiceStatus(McAfeeServiceStatusEnum.InitializeSuccess.ToString());
                    Logger.Log(Logger.Level.Info, "McAfeeSdkNative.InitializeService succeed, don't need call register API.");
                }
            }
            else
            {
                // An untrusted SDK is recorded and reported as not initialized, without any SDK
                // call.
                AddServiceStatus(McAfeeServiceStatusEnum.InitFailForSdkNotTrusted.ToString());
            }

            return bRet;
        }

        private static void AddServiceStatus(string status)
        {
            // Locked because the worker, thread-pool calls and response building all touch the
            // list.
            lock (ServiceStatusHistory)
            {
                ServiceStatusHistory.Add(status);
            }
        }

        /// <summary>
        /// Starts a new worker that initializes the service again before taking requests.
        /// Called under workerLock.
        /// </summary>
        private static void RestartWorker()
        {
            // The new thread runs workerBody after initializing, so it unregisters on idle just
            // like the first worker.
            McAfeeThread = new Thread(() =>
            {
                initiallized = InitializeService();
                workerBody();
            });
            // Set before Start while the caller holds workerLock, so no second worker is started
            // for the same backlog.
            workerRunning = true;
            McAfeeThread.Start();
        }

        private static bool IsMcAfeeDashboardServiceInstalled()
        {
            bool installed = false;
            // Opens the key in the default registry view. A missing key leaves installed false
            // without logging.
            using (var dashboardServiceReg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)?.OpenSubKey(McAfeeDashboardServiceKey))
            {
                if (dashboardServiceReg != null)
                {
                    // "Install" is key only created by AMSDashboardService and its value is 1 after install McAfee. It is always there after McAfee is installed, regardless of its usage/configuration.
                    if (dashboardServiceReg.GetValue("Install")?.ToString() == "1")
                    {
                        // The Install flag alone is not enough: the service executable must also
                        // exist under Program Files.
                        installed = File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"McAfeeDashboard\McSecDashboardService.exe"));
                    }
                    else
                    {
                        Logger.Log(Logger.Level.Warning, "IsMcAfeeDashboardServiceInstalled service not installed");
                    }
                }
            }

            return installed;
        }

        private static bool CapabilityCheck(McAfeeCallType callType, ref HRESULT ret)
        {
            bool result = false;
            try
            {
                string checkResult = "";
                // ret receives the SDK's HRESULT so the caller can tell a failed check from a
                // negative answer.
                ret = McAfeeSdkNative.CapabilityCheckCall(ref checkResult);
                if (ret == HRESULT.S_OK && !string.IsNullOrEmpty(checkResult))
                {
                    // The XML reply is deserialized into CapabilityApi. A capability counts as
                    // available only when its status element is "0"; a missing element or any
                    // other call type gives false.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(CapabilityApi));
                    using (TextReader reader = new StringReader(checkResult))
                    {
                        CapabilityApi result_this = (CapabilityApi)xmlSerializer.Deserialize(reader);
                        switch (callType)
                        {
                            case McAfeeCallType.OpenWssInContext:
                                result = result_this?.OpenWSSInContext?.status == "0";
                                break;
                            case McAfeeCallType.LaunchMcAfeeBuy:
                                result = result_this?.LaunchMcAfeeBuy?.status == "0";
                                break;
                        }
                    }
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Verbose, $"McAfeeSdkNative.CapabilityCheckCall success, return value: {checkResult}");
                }
                else
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Error, $"McAfeeSdkNative.CapabilityCheckCall failed, return code is: {ret}, return value: {checkResult}");
                }
            }
            catch (Exception e)
            {
                // Deserialization or SDK exceptions become E_FAIL, so the caller reports a failed
                // check.
                ret = HRESULT.E_FAIL;
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "McAfeeSdkNative.CapabilityCheckCall exception, error message: " + e.Message);
            }
            return result;
        }

        private static bool IsServiceVersionMatch()
        {
            bool sameVersion = false;
            using (var dashboardServiceReg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)?.OpenSubKey(McAfeeDashboardServiceKey))
            {
                if (dashboardServiceReg != null)
                {
                    string serviceVersion = dashboardServiceReg.GetValue(McAfeeDashboardServiceVersion)?.ToString();
                    if (!string.IsNullOrEmpty(serviceVersion) && new Version(serviceVersion) >= new Version(MultiThreadSupportedVersion))
                    {
                        sameVersion = true;
                    }
                    else
                    {
                        Logger.Log(Logger.Level.Warning, $"IsServiceVersionMatch version not match, actual version:{serviceVersion}");
                    }
                }
            }

            return sameVersion;
        }

        /// <summary>
        /// Reports whether the RefCount key holds a non-empty value named by AppId. Any registry
        /// error is logged and counts as not registered.
        /// </summary>
        private static bool AlreadyRegistered()
        {
            bool registered = false;
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                {
                    RegistryKey entry = hklm.OpenSubKey(McAfeeDashboardRefCountRegisteryKey);
                    if (entry != null)
                    {
                        registered = !string.IsNullOrEmpty(entry.GetValue(AppId)?.ToString());
                        entry.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Warning, "AlreadyRegistered failed for error: " + ex.Message);
            }

            return registered;
        }
    }

    /// <summary>
    /// Status carries the SDK HRESULT and ResultString its raw text output. The two-argument
    /// constructor leaves ErrorMessage null.
    /// </summary>
    public class McAfeeResponse
    {
        public HRESULT Status;
        public string ResultString;
        public string ErrorMessage;

        public McAfeeResponse(HRESULT status, string resultString)
        {
            Status = status;
            ResultString = resultString;
        }

        public McAfeeResponse(HRESULT status, string resultString, string errorMessage)
        {
            Status = status;
            ResultString = resultString;
            ErrorMessage = errorMessage;
        }
    }

    /// <summary>
    /// Queue item. Type and param identify duplicates, and CallAction is the source whose task
    /// every matching caller awaits.
    /// </summary>
    public class McAfeeRequest
    {
        public McAfeeCallType Type;
        public string param;
        public TaskCompletionSource<McAfeeResponse> CallAction;
    }
}
