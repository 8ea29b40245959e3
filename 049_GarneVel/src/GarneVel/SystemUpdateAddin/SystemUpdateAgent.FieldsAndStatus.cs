/*
 * Exposes the system update agent's status, auto-update, group-policy and driver-rollback entry
 * points, and holds the static state they share. SystemUpdate_GetStatus counts its concurrent
 * callers, decides whether full progress is reported, and then either waits for a running instance
 * or runs the update task-list check before building the response. When its last caller leaves, it
 * resets the shared progress flag and delegate. SystemUpdate_DoAutoUpdate and the plugin-migration
 * path start background search, download and install runs. Each run clears the running flag and
 * the keep-alive once it finishes. Rollback runs a signed helper executable once per hardware ID,
 * then clears the stored IDs and records the result in update history.
 */
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using GarneVel.SystemUpdateAddin.PayloadTypes;
using GarneVel.SystemUpdateAddin.ScheduleUpdate;
using GarneVel.SystemUpdateAddin.Utilities.RpcClients;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.ProcessUtil;
using ProcessLauncher = Evritra.VantageService.Utilities.ProcessUtil.ProcessLauncher;
using Evritra.VantageService.Utilities.RegistryUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Nls;
using Rendavan.UpdateHistory;
using Rendavan.Util;
using Telrevex.Util.Enum;

namespace GarneVel.SystemUpdateAddin
{
    public partial class SystemUpdateAgent
    {
        //Define singleton message pump manager instance to avoid memory overhead
        private static MessagePumpManager messagePumpManager = MessagePumpManager.Instance;


        // Static modern service RpcClient
        private static IRpcClient _suRpcClient = new SURpcClient();

        // systemupdatestatus delegate
        private static systemUpdateStatusDelegate _systemupdatestatusdelegate = null;

        // Updates schedule xml path
        public static string _UpdateScheduleXmlPath = EnvironmentManager.GetAppDataFolder() + @"session\UpdateSchedule.xml";
        private static readonly object _updateScheduleXmlLock = new object();

        // Ignored updates xml path
        private static string _IgnoredUpdatesXmlPath = EnvironmentManager.GetAppDataFolder() + @"session\IgnoredUpdates.xml";

        // Metric record xml path
        private static string _SentMetricOfPackage = EnvironmentManager.GetAppDataFolder() + @"session\ProblematicUpdates.xml";
        /// <summary>
        /// Record of one package kept in the problematic-updates history. Date defaults to the
        /// current UTC time, formatted by DateTime.ToString under the current culture when the
        /// object is created.
        /// </summary>
        public class ProblematicPackage
        {
            public string PackageID { get; set; }
            public string Date { get; set; } = DateTime.UtcNow.ToString();
            public bool IsMetricSent { get; set; }
            public string Issue { get; set; }
        }
        /// <summary>
        /// Container for the problematic-package history. The list is created with the object, so a
        /// new instance never holds a null list.
        /// </summary>
        public class ProblematicPackages
        {
            public List<ProblematicPackage> ProblematicPackagesHistory { get; set; } = new List<ProblematicPackage>();
        }

        // Schedule task path
        private static string _ScheduleTaskPath = @"\Evritra\Vantage\Schedule";

        // Schedule task name
        private static string _ScheduleTaskName = "ZenviDex_RENDAVANUpdateTask";

        // Schedule weekly task name for integration purpose
        private static string _ScheduleWeeklyTaskName = "ZenviDex_WeeklyTask";

        // Only report Error and Success progress by default, full progress is enabled when received the first call from Vantage
        private static bool _IsReportProgress = false;

        // Folder only exists in preload OS
        private static string _FolderOnlyHaveInPreloadOS = @"C:\swwork";

        private static bool _isInstanceRunning = false;
        private static object thisLock = new object();
        /// <summary>
        /// Number of SystemUpdate_GetStatus calls in progress, changed only through Interlocked.
        /// When it drops to zero, the shared progress flag and delegate are reset.
        /// </summary>
        private static int _callGetStatusCount = 0;

        // Flag to repan delayed restart task.
        private static volatile bool _isDelayedRestartRunning = false;

        // Flag to show reboot is needed.
        private static volatile bool _isRebootNeeded = false;

        // Add a dummy response in case of error occurs in GetStatus()
        private static Response _currentStatusResponse = null;
        private static object _currentStatusResponseLock = new object();

        private static bool IsCancelingWhenChecking { get; set; } = false;
        private static bool IsCheckUpdateTaskRunning = false;
        public static bool IsCheckingOrInstalling = false;
        /// <summary>
        /// Held for the whole read, delete and start sequence of the plugin-migration check, so two
        /// callers cannot both read the same registry value before it is deleted.
        /// </summary>
        private static object _runSearchAndInstallLock = new object();

        /// <summary>
        /// This API is used to get update infomation on demand, no force cancel here.
        /// </summary>
        /// <param name="requestXml"></param>
        /// <param name="sessionId"></param>
        /// <param name="intermediateResponseFunction"></param>
        /// <returns></returns>
        public async Task<SystemUpdateStatusResponse> SystemUpdate_GetStatus(SystemUpdateStatusRequest requestXml, uint sessionId, Action<Response> intermediateResponseFunction)
        {
            // The count goes up before the try so the decrement in finally always pairs with it.
            // This holds on the early returns inside the try as well, since finally still runs on
            // those.
            System.Threading.Interlocked.Increment(ref _callGetStatusCount);

            // Returned unchanged when requestXml is null or an exception is caught, because
            // statusresponse is only replaced on the normal path at the end.
            SystemUpdateStatusResponse statusresponse = new SystemUpdateStatusResponse();
            try
            {
                if (requestXml != null)
                {
                    // Get the update task status
                    string updatetaskstage = UpateTaskListDataBase.Instance.GetUpdateTaskStage();
                    LogUtil.Logger.Info($"Get stage is:{updatetaskstage}");

                    // The check is case-insensitive, so "true", "True" and "TRUE" turn progress
                    // on, and any other text leaves it off for now.
                    _IsReportProgress = (requestXml.reportProgress.ToUpper() == "TRUE" ? true : false);
                    string lastSessionId = UpateTaskListDataBase.Instance.GetUpdateTaskSessionId();

                    bool isSuccess = false;
                    EnvironmentManager.CurrentUapVersion = GetCurrentVantageVersion(ref isSuccess);

                    // Progress is also turned on when the caller did not ask for it, in two cases:
                    // a task stage other than idle, or an idle stage where the stored session ID
                    // matches the caller's. Example: stage idle, stored "5", sessionId 5 turns it
                    // on; stored "5" with sessionId 7 leaves it off.
                    if (!_IsReportProgress)
                    {
                        if (updatetaskstage == UpdateTaskStage.idle.ToString())
                        {
                            if (!string.IsNullOrEmpty(lastSessionId) && lastSessionId == sessionId.ToString())
                            {
                                _IsReportProgress = true;
                            }
                        }
                        else
                        {
                            _IsReportProgress = true;
                        }
                    }

                    if (_IsReportProgress)
                    {
                        // The caller's session ID is stored so a later idle-stage call from the
                        // same session is matched by the comparison above.
                        if (string.IsNullOrEmpty(lastSessionId) || (lastSessionId != sessionId.ToString()))
                        {
                            UpateTaskListDataBase.Instance.SetUpdateTaskSessionId(sessionId);
                        }
                    }

                    NlsResources.Instance.PluginLanguage = GetCurrentUserLanguage();

                    LogUtil.Logger.Info("GetStatus IsReportProgress is " + _IsReportProgress + ", AddinLanguage is " + NlsResources.Instance.PluginLanguage);

                    if (intermediateResponseFunction != null)
                    {
                        // The delegate is kept in a static field, so the most recent caller's
                        // callback replaces any earlier one. It is cleared in finally only when
                        // the last concurrent call leaves.
                        _systemupdatestatusdelegate = intermediateResponseFunction.Invoke;
                    }
                    else
                    {
                        LogUtil.Logger.Info("GetStatus intermediateResponseFunction is null!");
                    }

                    // Options are computed once from the final progress flag and reused for the
                    // full response at the end.
                    Action<Config.SystemUpdateOptions>[] options = ConfigGetStatusOptions(_IsReportProgress);

                    if (_IsReportProgress)
                    {
                        // A pending reboot with no check or install in progress returns a bare
                        // None response at once. It carries no options and skips the wait and the
                        // task-list check below.
                        if (_isRebootNeeded && !SystemUpdateAgent.IsCheckingOrInstalling)
                        {
                            // delayed restart is running after downloading
                            return ConstructSystemUpdateStatusResponse(PROGRESS_TYPE.None, string.Empty, null, null, null, null);
                        }

                        // If another instance is already running, a status response is sent first.
                        // The call then polls once per second until that instance is done, rather
                        // than starting a second check.
                        if (Get_IsInstancesRunning())
                        {
                            SendSystemUpdateStatusResponse();
                            LogUtil.Logger.Info("GetStatus instances is running!");

                            // wait for the task
                            while (Get_IsInstancesRunning())
                            {
                                // This is checked on every poll, so a reboot that becomes pending
                                // during the wait ends the wait early with a bare None response.
                                if (_isRebootNeeded && !SystemUpdateAgent.IsCheckingOrInstalling)
                                {
                                    // skip waiting while downloading is done and delayed restart is running, or all installtion is done, will send none directly 
                                    return ConstructSystemUpdateStatusResponse(PROGRESS_TYPE.None, string.Empty, null, null, null, null);
                                }
                                await Task.Delay(1000);
                            }
                            LogUtil.Logger.Info("GetStatus get instances!");
                        }
                        else
                        {
                            // Keep-alive is requested before the possibly long task-list check and
                            // is cancelled below after either branch.
                            AddinEnvironment.RequestKeepAlive();
                            await CheckUpdateTaskListStatus();
                        }
                        // The running flag is cleared after both the wait branch and the check
                        // branch.
                        Set_IsInstancesRunning(false);
                        CancelKeepAlive();
                    }

                    // Construct the full response
                    statusresponse = ConstructSystemUpdateStatusResponse(PROGRESS_TYPE.None, string.Empty, null, null, null, options);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller still receives a response
                // object.
                LogUtil.Logger.Info($"Exception while handling GetStatus contract request.\r\n{string.Empty}\r\n exception info:{ex.ToString()}");
            }
            finally
            {
                // Only the call that brings the count to zero resets the shared state. Clamping to
                // zero keeps a count that went below zero from carrying into later calls.
                if (System.Threading.Interlocked.Decrement(ref _callGetStatusCount) <= 0)
                {
                    _callGetStatusCount = 0;
                    _IsReportProgress = false;
                    _systemupdatestatusdelegate = null;
                }
            }

            return statusresponse;
        }

        /// <summary>
        /// Runs the task-list check or waits for one already in progress. IsCheckUpdateTaskRunning
        /// is only read here; when it is set, this method polls it every second and returns once it
        /// clears, without running its own check.
        /// </summary>
        private async Task CheckUpdateTaskListStatus()
        {
            // Only run one task at a time
            if (IsCheckUpdateTaskRunning)
            {
                LogUtil.Logger.Info("CheckUpdateTasklist is running!");
                while (IsCheckUpdateTaskRunning)
                {
                    await Task.Delay(1000);
                }
                LogUtil.Logger.Info("CheckUpdateTasklist finished!");
            }
            else
            {
                // Start the thread to execute the critical step: CheckUpdateTasklist,
                // start: Second call, CheckUpdateTasklist will return the rebootneeded tasklist (cached from the first call), 
                // if only this way, will miss the ScheduleUpdateTask, so have to call CheckUpdateTasklist firstly to sync with Ballon tip.
                LogUtil.Logger.Info("Check UpdateTasklist");
                // The launch mode is set to Manual before the check, so metrics raised during
                // CheckUpdateTasklist carry that trigger.
                MetricEventFactory.LaunchMode = MetricEventFactory.Constants.Trigger.Manual.ToString();
                await CheckUpdateTasklist(null);
            }
        }

        /// <summary>
        /// Check if a connected network interface is available.
        /// </summary>
        /// <returns></returns>
        public bool IsNetworkAvailable()
        {
            // Returns true at the first interface that passes every filter and shows IPv4 traffic.
            // No match or any exception gives false.
            try
            {
                foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (networkInterface.OperationalStatus == OperationalStatus.Up
                        // Loopback connection indicates that the computer has registered with DHCP but could not establish a network connection, so the IP address of this connection is already operational.
                        && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback
                        // Tunnel connection indicates that there may be tunnel exist between VPN clients, used to inform network agent to switch to full TELREVEX logic
                        // https://stackoverflow.com/questions/3640925/find-out-if-vpn-connection-is-available
                        && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                        // Make sure it's real hardware, not virtual device
                        && networkInterface.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0
                        && networkInterface.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0
                        && !networkInterface.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        // Calculate data that new interface has received/sent
                        IPv4InterfaceStatistics statistics = networkInterface.GetIPv4Statistics();
                        // An interface that is up but has neither received nor sent any IPv4 bytes
                        // is passed over. For example, 0 received and 0 sent is skipped, while 0
                        // received and 120 sent counts as connected.
                        if ((statistics.BytesReceived > 0)
                            || (statistics.BytesSent > 0))
                        {
                            LogUtil.Logger.Info($@"IsNetworkAvailable: {networkInterface.Name}-{networkInterface.Description} is connected");
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"Exception while IsNetworkAvailable. ErrMsg: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// For sending metrics when scheduled task didn't run
        /// </summary>
        public void SendMetricWhenScheduleTaskDidNotRun(string reason)
        {
            // Reports the reason as an exception metric of type "ScheduledTask", with an empty
            // second argument.
            MetricEventFactory.ExceptionEventTaskParams parameters = new MetricEventFactory.ExceptionEventTaskParams()
            {
                ExceptionInfo = reason,
                ExceptionType = "ScheduledTask",
            };
            NewMetricCollection.Exception(parameters, "");
        }

        public static void SendScheduleSubscriptionMetric(string reason)
        {
            // Same metric shape as above, tagged "ScheduleSubscription" instead.
            MetricEventFactory.ExceptionEventTaskParams parameters = new MetricEventFactory.ExceptionEventTaskParams()
            {
                ExceptionInfo = reason,
                ExceptionType = "ScheduleSubscription",
            };
            NewMetricCollection.Exception(parameters, "");
        }

        /// <summary>
        /// Only run once from plugin migration.
        /// </summary>
        private void CheckAndRunSearchAndInstall_FromPluginMigration()
        {
            // The registry value holds package IDs separated by semicolons.
            string registryKeyPath = @"HKLM\SOFTWARE\Evritra\SystemUpdateAddin\PluginMigration";
            string registryKeyName = "SearchAndInstallOnce";
            lock (_runSearchAndInstallLock)
            {
                try
                {
                    RegistryHelper registryHelper = new RegistryHelper();

                    string value = registryHelper.QueryValue(registryKeyPath, registryKeyName, false);
                    LogUtil.Logger.Info($"RunSearchAndInstall_FromPluginMigration - value: {value}");
                    // A missing, empty or whitespace-only value means nothing is pending, and
                    // nothing is deleted or started.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // Split keeps empty entries, so "A;B;" yields "A", "B" and an empty
                        // string. All of them are passed on as the Include list.
                        IEnumerable<string> packageIds = value.Split(';');

                        // The value is deleted before the install starts, so the migration install
                        // is started at most once, even if the run later fails.
                        registryHelper.DeleteValue(registryKeyPath, registryKeyName, false);
                        RunSearchAndInstall_PluginMigration(packageIds);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Info($"Error in CheckAndRunSearchAndInstall_FromPluginMigration: {ex.Message}");
                }
            }
        }

        private void RunSearchAndInstall_PluginMigration(IEnumerable<string> packageIds)
        {
            // Nothing is started while another instance is running.
            bool isInstanceRunning = Get_IsInstancesRunning();
            LogUtil.Logger.Info($"RunSearchAndInstall_FromPluginMigration: {isInstanceRunning}");
            if (isInstanceRunning)
            {
                return;
            }

            // The run is started without awaiting it, so this method returns as soon as the task
            // is queued. The package IDs become the request's Include array, with
            // progress-reporting options.
            Task.Run(async () =>
            {
                Action<Config.SystemUpdateOptions>[] options = ConfigGetStatusOptions(true);

                await SearchAndDownloadInstallUpdates(
                          ExecuteType.Normal,
                          null,
                          false,
                          options,
                          new AutoUpdateRequest { Include = System.Linq.Enumerable.ToArray(packageIds) },
                          null,
                          false,
                          TriggerType.SUHelper,
                          false,
                          false);
            });
        }

        /// <summary>
        /// Starts a scheduled auto update, or resumes the pending update task.
        /// </summary>
        /// <returns></returns>
        public AutoUpdateResponse SystemUpdate_DoAutoUpdate(AutoUpdateRequest request, string clientId)
        {
            // Status is the numeric value of a ResultStatus member, formatted as a string. It
            // stays unset if an exception is caught before one of the branches assigns it.
            AutoUpdateResponse response = new AutoUpdateResponse();

            try
            {
                // Picks one of three branches: an instance is already running, the stored stage is
                // idle so a fresh scheduled run starts, or some other stage means the pending task
                // list is resumed.
                if (Get_IsInstancesRunning())
                {
                    LogUtil.Logger.Info("SystemUpdate_DoAutoUpdate instances is running!");
                    response.Status = Convert.ToUInt32(Rendavan.Logic.ProgressThread.ResultStatus.CALL_IS_TASK_RUNNING).ToString();
                }
                else if (UpateTaskListDataBase.Instance.GetUpdateTaskStage() == UpdateTaskStage.idle.ToString())
                {
                    // The background run is discarded, not awaited. The stop notification, the
                    // running-flag reset and the keep-alive cancel sit after the catch, so they
                    // also run when the update throws.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            LogUtil.Logger.Info("SystemUpdate_DoAutoUpdate auto update start!");
                            AddinEnvironment.RequestKeepAlive();

                            ScheduleUpdateStatusManager.Instance.OnScheduleUpdateStart();

                            // Deferral is allowed only when the request asks for it and the defer
                            // agent reports deferral as enabled. A null request or a false flag
                            // leaves it off.
                            bool allowDefer = false;
                            if (request?.AllowDefer == true)
                            {
                                allowDefer = _DeferUpdatesAgent.DeferUpdateEnabled == true;
                            }

                            // Handle the ScheduleUpdate silence installation
                            var options = GetScheduleUpdateOptions();
                            // Runs the search, download and install with the schedule-update
                            // options, the caller's request and clientId, and the AD policy's
                            // download-before-confirm setting.
                            await SearchAndDownloadInstallUpdates(
                                ExecuteType.User,
                                null,
                                allowDefer,
                                options,
                                request,
                                clientId,
                                false,
                                TriggerType.SUHelper,
                                false,
                                _ADPolicyAgentWrapper.DownloadBeforeConfirm);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Logger.Info("SystemUpdate_DoAutoUpdate auto update exception : " + ex.ToString());
                        }

                        LogUtil.Logger.Info("SystemUpdate_DoAutoUpdate auto update end!");
                        ScheduleUpdateStatusManager.Instance.OnScheduleUpdateStop();

                        Set_IsInstancesRunning(false);
                        CancelKeepAlive();
                    });

                    // SUCCESS is returned as soon as the background run is queued, before any
                    // update work has finished.
                    response.Status = Convert.ToUInt32(Rendavan.Logic.ProgressThread.ResultStatus.SUCCESS).ToString();
                }
                else
                {
                    // For a non-idle stage the pending task list is resumed through
                    // CheckUpdateTasklist with schedule-update options, instead of starting a new
                    // search.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            LogUtil.Logger.Info("SystemUpdate_DoAutoUpdate pending task start!");
                            AddinEnvironment.RequestKeepAlive();

                            var options = GetScheduleUpdateOptions();
                            await CheckUpdateTasklist(options);
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Logger.Info("SystemUpdate_DoAutoUpdate pending task exception : " + ex.ToString());
                        }

                        LogUtil.Logger.Info("SystemUpdate_DoAutoUpdate pending task end!");
                        Set_IsInstancesRunning(false);
                        CancelKeepAlive();
                    });

                    // This branch reports CALL_IS_TASK_RUNNING even though it just started the
                    // resume itself.
                    response.Status = Convert.ToUInt32(Rendavan.Logic.ProgressThread.ResultStatus.CALL_IS_TASK_RUNNING).ToString();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("SystemUpdate_DoAutoUpdate exception : " + ex.ToString());
            }

            return response;
        }

        /// <summary>
        /// Check if current hardware is not supported by running system update.
        /// </summary>
        /// <returns></returns>
        public bool IsUnSupportSystemUpdteByHypothesis()
        {
            // A true result means system update is not supported. It is set only when the service
            // replies with SupportSystemUpdate equal to "false" in any casing. Errors, a non-zero
            // ErrorCode or missing fields all give false.
            var isSupport = false;

            try
            {
                var msgRequest = ComposeCalcRequest();
                // The RPC call is synchronous. The reply is a JSON Response, and its Payload is a
                // second JSON document read only when ErrorCode is 0.
                var resp = JsonConvert.DeserializeObject<Response>(_suRpcClient.MakeRequest(msgRequest));

                if (resp.ErrorCode == 0)
                {
                    var payload = JsonConvert.DeserializeObject<CalcResponse>(resp.Payload);
                    if (payload != null && payload.Result != null && payload.Result.SupportSystemUpdate != null)
                    {
                        isSupport = payload.Result.SupportSystemUpdate.ToLower() == "false" ? true : false;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("IsUnSupportSystemUpdteByHypothesis exception : " + ex.ToString());
            }

            return isSupport;
        }

        /// <summary>
        /// Builds a "calc" request for the "Utilities.DeviceFilter" contract. The options are
        /// serialized first and carried as a string inside the outer JSON, so the payload is JSON
        /// nested within JSON.
        /// </summary>
        public string ComposeCalcRequest()
        {
            var options = new CalcOptions("HypothesisGroups");
            var calcRequest = new CalcRequest()
            {
                Contract = "Utilities.DeviceFilter",
                Command = "calc",
                Payload = JsonConvert.SerializeObject(options)
            };
            return JsonConvert.SerializeObject(calcRequest);
        }

        public GroupPolicyInfoResponse SystemUpdate_GetGroupPolicyInfo(GroupPolicyInfoRequest request)
        {
            GroupPolicyInfoResponse response = new GroupPolicyInfoResponse();
            // Failure is the default. It becomes Success only when the info type matches
            // IsAutoUpdateControlByGP case-insensitively and the policy wrapper reports auto
            // update as controlled by group policy.
            response.Status = Result.Failure.ToString();

            try
            {
                // if AM return true, SU will disable manual auto set and then auto set
                if (request.InfoType.ToLower().Equals(InfoType.IsAutoUpdateControlByGP.ToString().ToLower())
                    && new ADPolicyAgentWrapper(new RegistryHelper()).IsAutoUpdateControlByGP
                    )
                {
                    response.IsAutoUpdateControlByGP = "true";
                    response.Status = Result.Success.ToString();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("SystemUpdate_GetGroupPolicyInfo exception : " + ex.ToString());
            }

            return response;
        }

        public RollbackUpdateResponse SystemUpdate_DoRollbackUpdate(RollbackUpdateRequest request)
        {
            // Each check below returns early with ErrorInfo set and Status still Failure: a
            // missing package ID, no history record, an empty hardware ID list, a missing helper
            // executable, or a failed signature check.
            RollbackUpdateResponse response = new RollbackUpdateResponse();
            response.Status = Result.Failure.ToString();

            try
            {
                LogUtil.Logger.Warn($"SystemUpdate_DoRollbackUpdate start to rollback update: {request?.PackageId}");

                if (string.IsNullOrEmpty(request?.PackageId))
                {
                    response.ErrorInfo = $"Cannot rollback update due to null packageId.";
                    LogUtil.Logger.Info(response.ErrorInfo);

                    return response;
                }

                DetailedUpdateHistory updateHistory = UpdateHistoryRecorder.Instance.SelectById(request.PackageId);
                if (updateHistory == null)
                {
                    response.ErrorInfo = $"Cannot find the update in history, packageId: {request.PackageId}";
                    LogUtil.Logger.Info(response.ErrorInfo);

                    return response;
                }

                if (string.IsNullOrEmpty(updateHistory.HardwareId))
                {
                    response.ErrorInfo = $"Cannot rollback update due to empty HardwareId, packageId: {request.PackageId}";
                    LogUtil.Logger.Info(response.ErrorInfo);

                    return response;
                }

                // The helper is expected under resources beside the assembly that defines this
                // type.
                string executablePath = Path.Combine(Path.GetDirectoryName(Assembly.GetAssembly(this.GetType())?.Location), @"resources\DiRollbackDriver64\DiRollbackDriver64.exe");

                if (!File.Exists(executablePath))
                {
                    response.ErrorInfo = $"Cannot find the rollback program - {executablePath}";
                    LogUtil.Logger.Info(response.ErrorInfo);

                    return response;
                }

                // The signature is checked before the helper is launched, so an executable that
                // fails it is never run.
                if (!ValidateEvritraSignature(executablePath))
                {
                    response.ErrorInfo = $"Failed to validate the certificate rollback program.";
                    LogUtil.Logger.Warn(response.ErrorInfo);

                    return response;
                }

                using (ProcessLauncher launcher = new ProcessLauncher())
                {
                    // Trailing commas are trimmed before splitting, so "A,B," gives two IDs. An
                    // inner gap such as "A,,B" still leaves an empty entry that is skipped but
                    // counted in the length.
                    string[] hardwaresArray = updateHistory.HardwareId.TrimEnd(',').Split(',');
                    int index = 0;
                    int result = 0;
                    foreach (string id in hardwaresArray)
                    {
                        ++index;
                        if (string.IsNullOrEmpty(id.Trim()))
                        {
                            LogUtil.Logger.Info($"Cannot rollback update due to empty HardwareId in the list.");
                            continue;
                        }

                        // One helper process is launched per hardware ID and waited on, so the IDs
                        // are rolled back one after another. The exit code decides the message for
                        // that ID.
                        Process process = launcher.LaunchUserProcess(executablePath, id, null, false, true);
                        IntPtr ipHandle = process.Handle;
                        process.WaitForExit();
                        int exitCode = process.ExitCode;
                        process.Dispose();

                        switch (exitCode)
                        {
                            // Only exit code 0 adds to the success count, which is compared with
                            // the total number of entries after the loop.
                            case 0:
                                {
                                    LogUtil.Logger.Info($"{index} / {hardwaresArray.Length}) HardwareId - {id} - is rolled back successfully.");
                                    ++result;
                                    continue;
                                }
                            // Codes 1 to 3 add a message for this ID and move on to the next one,
                            // so ErrorInfo can collect several messages.
                            case 1:
                                response.ErrorInfo += $@"({index} / {hardwaresArray.Length}) HardwareId - {id} - The parameter is incorrect. ";
                                continue;
                            case 2:
                                response.ErrorInfo += $@"({index} / {hardwaresArray.Length}) HardwareId - {id} - The value specified for HardwareId does not match any device on the system. ";
                                continue;
                            case 3:
                                response.ErrorInfo += $@"({index} / {hardwaresArray.Length}) HardwareId - {id} - No backup driver is set for the device. ";
                                continue;
                            // Codes 4 and 5 replace all collected messages and stop at once. Any
                            // remaining IDs are not tried, and Status stays Failure.
                            case 4:
                                response.ErrorInfo = @"The caller does not have Administrator privileges. By default, Windows requires that the caller have Administrator privileges to roll back a driver package.";
                                return response;
                            case 5:
                                response.ErrorInfo = @"The calling application is a 32-bit application that is attempting to execute in a 64-bit environment, which is not allowed.";
                                return response;
                            default:
                                {
                                    // For any other exit code, the calling thread's last Win32
                                    // error is read and its system message text is appended.
                                    string fullErrorMsg = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                                    response.ErrorInfo += $"({index} / {hardwaresArray.Length}) HardwareId - {id} - Exit code: {exitCode}, error code: {Marshal.GetLastWin32Error()}, error message: {fullErrorMsg}. ";
                                }
                                break;
                        }
                    }

                    // Success requires every entry, empty ones included, to exit with 0. For
                    // example, with three IDs of which two succeed, Status stays Failure and
                    // ErrorInfo describes the third.
                    if (result == hardwaresArray.Length)
                    {
                        response.Status = Result.Success.ToString();

                        Dictionary<string, Update> packageIdMapping = new Dictionary<string, Update>();
                        Dictionary<Update, string> commandMapping = new Dictionary<Update, string>();
                        // Both maps are filled by reference from the plugin database. The
                        // package-to-update map is used to find the stored update for this history
                        // record.
                        PluginDataBase.Instance.GetPluginDataBase(ref packageIdMapping, ref commandMapping);

                        if (packageIdMapping.ContainsKey(updateHistory.Id))
                        {
                            Update update = DataBase.Instance.GetUpdate(packageIdMapping[updateHistory.Id]);
                            // The stored hardware IDs are cleared and saved, so the device IDs
                            // just rolled back are no longer tied to this update.
                            update.HardwareId = string.Empty;
                            DataBase.Instance.ChangeHardwareId(update, false);
                            LogUtil.Logger.Info($"HardwareId(s) - {updateHistory.HardwareId} - are cleared from DB.");

                            // The rollback is recorded in the update history, and a history entry
                            // is saved for the update with the status text "InstallSuccess".
                            UpdateHistoryRecorder.Instance.RecordUpdateInstallationResult(update, UpdateStatus.RollbackSuccess);
                            UpdateHistoryManager manager = new UpdateHistoryManager();
                            manager.SaveUpdateHistory(update, "InstallSuccess", "");
                        }
                        else
                        {
                            LogUtil.Logger.Info($"Cannot find update {updateHistory.Id} and clear HardwareId(s) {updateHistory.HardwareId}.");
                        }
                    }

                    LogUtil.Logger.Info($"Rolled back ({result} / {hardwaresArray.Length}) HardwareId(s). Result: {response.Status}");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn($"SystemUpdate_DoRollbackUpdate exception: {ex.ToString()}");
                // The exception message replaces any per-ID messages collected before the failure.
                response.ErrorInfo = ex.Message;
            }
            finally
            {
                // This runs on every exit path, the early returns included, so any error text is
                // logged whichever way the method leaves.
                if (!string.IsNullOrEmpty(response.ErrorInfo))
                {
                    LogUtil.Logger.Info(response.ErrorInfo);
                }
            }

            return response;
        }
    }
}
