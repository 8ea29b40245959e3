/*
 * Handles the power suspend and resume lifecycle of the update agent, decides when the add-in may
 * drop its keep-alive or unload, builds the callback behind the update confirmation dialog, and
 * relays search, download, install and detect-install progress. Suspend reads the stored task
 * stage and cancels a running search or download, while resume waits, re-runs the task list check
 * under a keep-alive, and then tries to release the add-in. Progress callbacks wrap each report in
 * a Response, cache it through the lock-guarded current status response, and forward it to the
 * delegate registered for that operation. The cached response is pushed to the status delegate at
 * once only while _IsReportProgress is set; the no-argument SendSystemUpdateStatusResponse pushes
 * it on demand.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GarneVel.SystemUpdateAddin.Config;
using GarneVel.SystemUpdateAddin.Defer;
using GarneVel.SystemUpdateAddin.ScheduleUpdate;
using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;
using GarneVel.SystemUpdateAddin.GeneralService;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Logic;
using Rendavan.Util;
using Telrevex.DataTypes;
using Common.telrevex_util;
using ResultStatus = Rendavan.Logic.ProgressThread.ResultStatus;
using Newtonsoft.Json;

namespace GarneVel.SystemUpdateAddin
{
    public partial class SystemUpdateAgent
    {
        /// <summary>
        /// Starts detect-install tracking, then sets the suspend flags and acts on the stored
        /// stage. A Download or Search stage has its plugin work cancelled and the running flag
        /// cleared, so a later resume is free to start again. An Install stage is left running and
        /// only marks IsSuspendWhenInstall, which makes HandleResumeEvent skip its work. Exceptions
        /// are logged, not rethrown.
        /// </summary>
        public void HandleSuspendEvent()
        {
            try
            {
                LogUtil.Logger.Info("HandleSuspendEvent");
                // Progress from detect-install comes back through
                // SystemUpdate_DetectInstallCallBack, which forwards it only when its isReport
                // argument is true.
                UpateTaskListDataBase.Instance.BeginToDetectInstall(SystemUpdate_DetectInstallCallBack);
                string updateTaskStage = UpateTaskListDataBase.Instance.GetUpdateTaskStage();
                LogUtil.Logger.Info("HandleSuspendEvent - current stage is " + updateTaskStage);
                // Cleared before the stage check, so the flag ends up true only when this suspend
                // found the Install stage.
                EnvironmentManager.Instance.IsSuspendWhenInstall = false;
                EnvironmentManager.Instance.IsSystemSuspend = true;
                EnvironmentManager.Instance.IsSystemResume = false;
                // The stage is compared by its enum name as a string; any other value, including
                // null or empty, leaves everything but the flags above unchanged.
                if (UpdateTaskStage.Download.ToString() == updateTaskStage)
                {
                    PluginController.Instance.Cancel("Download");
                    Set_IsInstancesRunning(false);
                }
                else if (UpdateTaskStage.Search.ToString() == updateTaskStage)
                {
                    PluginController.Instance.Cancel("Search");
                    Set_IsInstancesRunning(false);
                }
                else if (UpdateTaskStage.Install.ToString() == updateTaskStage)
                {
                    EnvironmentManager.Instance.IsSuspendWhenInstall = true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception: SystemUpdateAgent-HandleSuspendEvent " + ex.Message);
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it, and everything before the first await runs on
        /// the thread that raised the event, including the Thread.Sleep calls below. Only
        /// exceptions caught inside the try are logged; the cleanup after the catch runs on normal
        /// completion or after a caught exception.
        /// </summary>
        public async void HandleResumeEvent()
        {
            try
            {
                EnvironmentManager.Instance.IsSystemSuspend = false;
                EnvironmentManager.Instance.IsSystemResume = true;
                EnvironmentManager.Instance.ResumeDateTime = DateTime.Now;
                LogUtil.Logger.Info("HandleResumeEvent");
                // A suspend that happened during install makes this return exit the whole method,
                // so the cleanup after the catch does not run, as it is not in a finally block.
                if (EnvironmentManager.Instance.IsSuspendWhenInstall)
                {
                    return;
                }
                // Waits 5 seconds when a Vantage process is found and 120 seconds otherwise before
                // checking again.
                if (this.IsVantageRunning() || Tools.IsVantage3Running())
                {
                    Thread.Sleep(5000);
                }
                else
                {
                    Thread.Sleep(120000);
                }
                // Another instance already doing the work means an early return, which also skips
                // the running-flag reset, keep-alive cancel and unload at the end.
                if (Get_IsInstancesRunning())
                {
                    LogUtil.Logger.Info("HandleResumeEvent - Instances is running!");
                    return;
                }
                // The launch mode is defaulted to Unattended only when nothing has set it yet, so
                // an existing value is kept for metrics.
                if (string.IsNullOrEmpty(MetricEventFactory.LaunchMode))
                {
                    MetricEventFactory.LaunchMode = MetricEventFactory.Constants.Trigger.Unattended.ToString();
                }
                // Keep-alive is requested before the await so the add-in stays loaded during
                // CheckUpdateTasklist; it is released by CancelKeepAlive below.
                AddinEnvironment.RequestKeepAlive();
                await this.CheckUpdateTasklist(null);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception: SystemUpdateAgent-HandleResumeEvent " + ex.Message);
            }
            LogUtil.Logger.Info("HandleResumeEvent - Set IsInstancesRunning as false");
            Set_IsInstancesRunning(false);
            this.CancelKeepAlive();
            // Passing false keeps the Vantage-running check, so the add-in stays loaded while
            // either Vantage process is found.
            this.UnloadAddin(false);
        }

        /// <summary>
        /// Returns true only after AddinEnvironment.Exit is called. The checks run in order: a
        /// third-party contract request, a delayed restart, a running instance, and, unless
        /// forContract is true, a running Vantage process; the first that holds returns false. Any
        /// exception also returns false.
        /// </summary>
        public bool UnloadAddin(bool forContract = false)
        {
            try
            {
                bool isThirdRequestRunning = ContractAgent.CheckThirdRequestRunning();
                if (isThirdRequestRunning)
                {
                    return false;
                }
                if (_isDelayedRestartRunning)
                {
                    LogUtil.Logger.Info("The delayed restart is running, not to unload plugin");
                    return false;
                }
                if (GetInstanceRunningValue())
                {
                    LogUtil.Logger.Info("Could not Unload the Addin, there is an instance running");
                    return false;
                }
                if (!forContract)
                {
                    if (this.IsVantageRunning() || Tools.IsVantage3Running())
                    {
                        return false;
                    }
                }
                LogUtil.Logger.Info("Unload SystemUpdatePlugin");
                LogUtil.Logger.Info(string.Format("CheckThirdRequestRunning: {0}", isThirdRequestRunning));
                AddinEnvironment.Exit();
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception is generated when UnloadPlugin : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Applies the same third-party request, delayed restart and running instance guards as
        /// UnloadAddin, plus a dock WMI guard, but has no Vantage check. Returns true only once
        /// AddinEnvironment.CancelKeepAlive has been called; exceptions return false.
        /// </summary>
        public bool CancelKeepAlive()
        {
            try
            {
                bool isThirdRequestRunning = ContractAgent.CheckThirdRequestRunning();
                if (isThirdRequestRunning)
                {
                    return false;
                }
                if (SystemUpdateAgent._isDelayedRestartRunning)
                {
                    LogUtil.Logger.Info("The delayed restart is running, not to CancelKeepAlive addin");
                    return false;
                }
                // The dock flag is read under DockAutoUpdate's own lock; the lock is released
                // before the instance check that follows.
                lock (DockAutoUpdate.isDockWMILock)
                {
                    if (DockAutoUpdate.isDockWMIRunning)
                    {
                        LogUtil.Logger.Info("Dock WMI function is running, not to CancelKeepAlive addin");
                        return false;
                    }
                }
                if (GetInstanceRunningValue())
                {
                    LogUtil.Logger.Info("Could not CancelKeepAlive the Addin, there is an instance running");
                    return false;
                }
                LogUtil.Logger.Info("Cancel keepalive SystemUpdateAddin");
                LogUtil.Logger.Info(string.Format("CheckThirdRequestRunning: {0}", isThirdRequestRunning));
                AddinEnvironment.CancelKeepAlive();
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception is generated when CancelKeepAlive : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Each Create helper builds a new collaborator from concrete wrappers on every call;
        /// nothing is cached by these helpers.
        /// </summary>
        private DeferUpdatesAgent CreateDeferAgent()
        {
            return DeferUpdatesAgent.Create(new EnvironmentUtilitiesWrapper());
        }

        private IADPolicyAgentWrapper CreateADPolicyAgentWrapper()
        {
            return new ADPolicyAgentWrapper(new RegistryHelper());
        }

        private ScheduleUpdateBaseAgent CreateScheduleAgent()
        {
            return ScheduleUpdateBaseAgent.Create(new EnvironmentUtilitiesWrapper());
        }

        private ScheduleUpdateXMLReader CreateScheduleXMLReader()
        {
            FileWrapper fileWrapper = new FileWrapper();
            ConfigScheduleTaskSubscription configScheduleTask = new ConfigScheduleTaskSubscription();
            return new ScheduleUpdateXMLReader(fileWrapper, EnvironmentManager.Instance, configScheduleTask);
        }

        private IScheduleUpdateActiveHours CreateScheduleUpdateActiveHours()
        {
            RegistryHelper registry = new RegistryHelper();
            Tool_ScheduleWrapper tool_ScheduleWrapper = new Tool_ScheduleWrapper();
            return new ScheduleUpdateActiveHours(registry, tool_ScheduleWrapper);
        }

        /// <summary>
        /// Vantage is detected by process name; one or more matches means running, and any
        /// exception is logged and treated as not running.
        /// </summary>
        private bool IsVantageRunning()
        {
            try
            {
                System.Diagnostics.Process[] processesByName = System.Diagnostics.Process.GetProcessesByName("Evritra.Discovery");
                if (processesByName != null && processesByName.Length >= 1)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception is generated when UnloadPlugin : " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// A non-empty simulated version overrides the package lookup. Otherwise returns the
        /// installed package's AppVersion text, or an empty string when no package is found or the
        /// lookup throws.
        /// </summary>
        private string GetCurrentUWPVersion(string familyName)
        {
            if (!string.IsNullOrEmpty(EnvironmentManager.Instance.SimulatedUapVersion))
            {
                return EnvironmentManager.Instance.SimulatedUapVersion;
            }
            string result = "";
            try
            {
                PackageInformation installedPackagesByFmailyName = new PackageLocator().GetInstalledPackagesByFmailyName(familyName);
                if (installedPackagesByFmailyName != null)
                {
                    result = installedPackagesByFmailyName.AppVersion.ToString();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(string.Concat(new string[]
                {
                    "Failed to get ",
                    familyName,
                    " version,",
                    ex.Message
                }));
            }
            return result;
        }

        /// <summary>
        /// Tries the three family names in order and keeps the first non-empty version.
        /// isForEnterprise becomes true only when the first two return empty and the third supplies
        /// a version; with all three empty the result is an empty string and the flag stays false.
        /// </summary>
        private string GetCurrentVantageVersion(ref bool isForEnterprise)
        {
            string version = string.Empty;
            isForEnterprise = false;
            version = GetCurrentUWPVersion(UAP_FAMILYNAME);
            if (string.IsNullOrEmpty(version))
            {
                version = GetCurrentUWPVersion(UAP_FAMILYNAME_BETA);
                if (string.IsNullOrEmpty(version))
                {
                    version = GetCurrentUWPVersion(UAP_VANTAGE_LE_FAMILYNAME);
                    if (!string.IsNullOrEmpty(version))
                    {
                        isForEnterprise = true;
                    }
                }
            }
            return version;
        }

        /// <summary>
        /// Returns a closure over confirmOptions that shows the confirmation dialog for the given
        /// updates, records the click metric, and returns true only for OK_YES. Every other result
        /// may schedule a later or defer task, then runs the cancel handler and removes the update
        /// IDs from the stored task list before notifying.
        /// </summary>
        private Func<Update[], bool> GetConfirmCallback(ConfirmOptions confirmOptions)
        {
            return delegate (Update[] updates)
            {
                bool result = false;
                // The IDs are taken once because both the dialog and the task list removal below
                // use them.
                string[] updateIds = (from item in updates
                                  select item.Id).ToArray<string>();
                SUMessageBox.Win32DialogResult dialogResult = IsContinueAfterPopNotifyMessageBox(updateIds, confirmOptions.AvailableUpdateList, confirmOptions.SupportDefer, confirmOptions.AppName, confirmOptions.DetectDND, confirmOptions.SupportLater, confirmOptions.AutoClose, false);
                this.SendMetricClickRebootNotification(dialogResult, confirmOptions.SupportLater);
                if (dialogResult == SUMessageBox.Win32DialogResult.OK_YES)
                {
                    // With defer support, accepting clears the in-memory defer state and runs the
                    // DELETEDEFER subscription command so a pending defer does not fire after the
                    // user agreed.
                    if (confirmOptions.SupportDefer)
                    {
                        DeferUpdatesAgent deferUpdatesAgent = this._DeferUpdatesAgent;
                        if (deferUpdatesAgent != null)
                        {
                            deferUpdatesAgent.Clear();
                        }

                        ConfigScheduleTaskSubscription.Execute(new string[]
                        {
                            "DELETEDEFER"
                        });
                    }
                    // Vantage is launched to its status page only when the options ask for the
                    // delayed reboot notice and the task list database says to launch Vantage.
                    if (confirmOptions.ShowRebootDelayed && UpateTaskListDataBase.Instance.GetIsLaunchVantage())
                    {
                        LaunchVantageWithParameter("evritra-companion:PARAM?featureId=E40B12CE-C5DD-4571-BBC6-7EA5879A8472&action=showstatus");
                    }
                    result = true;
                }
                else 
                { 
                    // Later with defer support creates a defer task, Later without it creates a
                    // later task, Timeout_Later always creates a later task, and Timeout_Cancel
                    // only logs.
                    if (dialogResult == SUMessageBox.Win32DialogResult.Later)
                    {
                        LogUtil.Logger.Info("User selected Later");

                        if (confirmOptions.SupportDefer)
                        {
                            this.CreateDeferTask(true);
                        }
                        else
                        {
                            this.CreateLaterTask();
                        }
                    }
                    else if (dialogResult == SUMessageBox.Win32DialogResult.Timeout_Later)
                    {
                       LogUtil.Logger.Info("Dialog auto closed with Later selected");
                       this.CreateLaterTask();
                    }
                       else if (dialogResult == SUMessageBox.Win32DialogResult.Timeout_Cancel)
                    {
                       LogUtil.Logger.Info("Dialog auto closed with Cancel selected");
                    }
                    else
                    {
                       // Any other dialog result counts as a cancel. CanceledForDND additionally
                       // records a metric and a failure entry per update, and when the trigger was
                       // a defer task it reschedules as a later task.
                       LogUtil.Logger.Info("User cancelled installation");
                       if (dialogResult == SUMessageBox.Win32DialogResult.CanceledForDND)
                       {
                            LogUtil.Logger.Info("Update cancelled as notifications are not allowed.");
                            NewMetricCollection.UpdateCanceledInDNDMode();
                            if (updates != null && updates.Length != 0)
                            {
                                KeyProcessLogger.Instance.SetCurrentUpdatePhase(UpdatePhase.Download);
                                KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.Cancel);

                                foreach (Update update in updates)
                                {
                                    // Updates without reboot information are skipped, since the
                                    // package info call reads Reboot.Type.
                                    if (update.Package.Reboot == null)
                                    {
                                        continue;
                                    }
                                    KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(update.Id, update.Source, update.Package.Reboot.Type, update.Package.Version, update.Title);
                                    KeyProcessLogger.Instance.LogFailInfo("The update was canceled because the OS is in Do Not Disturb mode.", null);
                                }
                            }
                            if (_triggerType == TriggerType.DeferTask)
                            {
                                this.CreateLaterTask();
                            }
                        }
                    }
                    // This part runs for every non-OK result, including Later, so the update IDs
                    // leave the task list even when a later or defer task was just created.
                    Action cancelScheduleUpdateHandler = confirmOptions.CancelScheduleUpdateHandler;
                    if (cancelScheduleUpdateHandler != null)
                    {
                        cancelScheduleUpdateHandler();
                    }
                    UpateTaskListDataBase.Instance.UpdateUpdateTaskListByRemovelist(updateIds);
                    UpateTaskListDataBase.Instance.CheckAndNotify();
                }
                return result;
            };
        }

        /// <summary>
        /// Does nothing when no search delegate is registered. The current step becomes the
        /// payload, the cached status is updated, and then the search delegate receives the
        /// response; exceptions are swallowed without logging.
        /// </summary>
        private void SystemUpdate_GetAvailableUpdateCallBack(SEARCH_PROGRESS_INFO msg_info)
        {
            if (this._getavailableupdatesdelegate == null)
            {
                return;
            }
            try
            {
                SearchProgressResponse searchProgressResponse = new SearchProgressResponse();
                searchProgressResponse.CurrentStep = msg_info.CurrentStep.ToString();
                Response progressResponse = new Response
                {
                    ErrorCode = 0,
                    ErrorDesc = "Succeed",
                    Percentage = msg_info.Percentage,
                    Payload = searchProgressResponse.ToJson(),
                    Type = ResponseType.Immediate
                };
                // The cached status is updated before the search delegate is called, so the status
                // delegate can report the same percentage.
                SendSystemUpdateStatusResponse(PROGRESS_TYPE.SearchProgress, msg_info.Percentage.ToString(), searchProgressResponse, null, null);
                this._getavailableupdatesdelegate(progressResponse);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reports with isReport false are ignored; reported ones update the cached status without
        /// touching any operation delegate.
        /// </summary>
        private void SystemUpdate_DetectInstallCallBack(int percentage, bool isReport)
        {
            try
            {
                if (isReport)
                {
                    SendSystemUpdateStatusResponse(PROGRESS_TYPE.DetectInstallProgress, percentage.ToString(), null, null, null);
                    return;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception: SystemUpdate_DetectInstallCallBack " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the status payload, wraps it with the parsed percentage and caches it; it is
        /// pushed to the status delegate only while _IsReportProgress is true. A Percentage that
        /// int.Parse rejects throws, is logged, and leaves the cache unchanged.
        /// </summary>
        public void SendSystemUpdateStatusResponse(PROGRESS_TYPE progresstype, string Percentage, SearchProgressResponse searchprogress, DownloadProgressResponse downloadprogress, InstallProgressResponse installprogress)
        {
            try
            {
                SystemUpdateStatusResponse statusResponse = new SystemUpdateStatusResponse();
                // The instance created on the line above is replaced by the result of this call.
                statusResponse = ConstructSystemUpdateStatusResponse(progresstype, Percentage, searchprogress, downloadprogress, installprogress, null);
                Response response = new Response();
                response.ErrorCode = 0;
                response.ErrorDesc = "Succeed";
                response.Percentage = int.Parse(Percentage);
                response.Payload = statusResponse.ToJson();
                response.Type = ResponseType.Immediate;
                this.SetCurrentStatusResponse(response);
                if (_IsReportProgress)
                {
                    this.SendSystemUpdateStatusResponse();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception: SendSystemUpdateStatusResponse " + ex.Message);
            }
        }

        /// <summary>
        /// These accessors share _currentStatusResponseLock with the no-argument
        /// SendSystemUpdateStatusResponse, so setting or reading waits while a push is in progress.
        /// </summary>
        private void ResetCurrentStatusResponse()
        {
            lock (_currentStatusResponseLock)
            {
                _currentStatusResponse = null;
            }
        }

        private void SetCurrentStatusResponse(Response value)
        {
            lock (_currentStatusResponseLock)
            {
                _currentStatusResponse = value;
            }
        }

        private Response GetCurrentStatusResponse()
        {
            lock (_currentStatusResponseLock)
            {
                return _currentStatusResponse;
            }
        }

        /// <summary>
        /// Pushes the cached response to the status delegate while holding the lock, so the
        /// delegate runs under it; a null delegate or an empty cache sends nothing.
        /// </summary>
        public void SendSystemUpdateStatusResponse()
        {
            try
            {
                if (_systemupdatestatusdelegate != null)
                {
                    lock (_currentStatusResponseLock)
                    {
                        if (_currentStatusResponse != null)
                        {
                            // While canceling during a check, a cached Search-stage payload gets
                            // its StatusCode replaced by the CheckUpdateCanceling value; the
                            // cached response itself is changed, so later pushes carry it too.
                            if (IsCancelingWhenChecking)
                            {
                                SystemUpdateStatusResponse systemUpdateStatusResponse = SerializeUtil.Serialization<SystemUpdateStatusResponse>.FromJson(_currentStatusResponse.Payload);
                                if (systemUpdateStatusResponse != null)
                                {
                                    if (systemUpdateStatusResponse.status == UpdateTaskStage.Search.ToString())
                                    {
                                        systemUpdateStatusResponse.StatusCode = Convert.ToUInt32(ResultStatus.CheckUpdateCanceling).ToString();
                                        _currentStatusResponse.Payload = systemUpdateStatusResponse.ToJson();
                                    }
                                }
                            }

                            _systemupdatestatusdelegate.Invoke(_currentStatusResponse);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception: SendSystemUpdateStatusResponse NoArgs" + ex.Message);
            }
        }
        /// <summary>
        /// Sends one fixed response at 100 percent whose payload is only the progress data type
        /// name. An unknown message type falls back to the search type and is logged; a null
        /// callback sends nothing.
        /// </summary>
        public void SendProgressMsgIfInstanceIsRunning(Action<Response> intermediateResponseFunction, MSG_TYPE msgtype)
        {
            if (intermediateResponseFunction == null)
            {
                return;
            }
            try
            {
                string type = string.Empty;
                switch (msgtype)
                {
                    case MSG_TYPE.GetAvailableUpdate:
                        type = ContractConstants.Get.DataTypeSearchProgress;
                        break;
                    case MSG_TYPE.DownloadAndInstall:
                        type = ContractConstants.Get.DataTypeDownloadProgress;
                        break;
                    default:
                        type = ContractConstants.Get.DataTypeSearchProgress;
                        LogUtil.Logger.Info("error msgtype " + msgtype.ToString());
                        break;
                }
                Response progressResponse = new Response
                {
                    ErrorCode = 0,
                    ErrorDesc = "Succeed",
                    Percentage = 100,
                    Payload = type,
                    Type = ResponseType.Immediate
                };
                intermediateResponseFunction(progressResponse);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception: SendProgressMsgIfInstanceIsRunning " + ex.Message);
            }
        }

        /// <summary>
        /// Does nothing without a registered download-and-install delegate. For an unknown action
        /// type the progress type stays None, the percentage 0 and the payload empty, and a
        /// response is still sent; exceptions are swallowed without logging.
        /// </summary>
        private void SystemUpdate_DownloaderAndInstallCallBack(DOWNLOAD_AND_INSTALL_PROGRESS_INFO msg_info)
        {
            if (this._downloadandinstalldelegate == null)
            {
                return;
            }
            int percentage = 0;
            PROGRESS_TYPE progress = PROGRESS_TYPE.None;
            DownloadProgressResponse downloadProgressResponse = null;
            InstallProgressResponse installProgressResponse = null;
            string payload = string.Empty;
            try
            {
                switch (msg_info.CurrentActionType)
                {
                    case CURRENT_ACTION_TYPE.ActionType_Download:
                        progress = PROGRESS_TYPE.DownloadProgress;
                        downloadProgressResponse = new DownloadProgressResponse();
                        downloadProgressResponse.DownloadSize = msg_info.DownloadProgress.DownloadSize.ToString();
                        downloadProgressResponse.TotalSize = msg_info.DownloadProgress.TotalSize.ToString();
                        downloadProgressResponse.TotalNumber = msg_info.DownloadProgress.TotalNumber.ToString();
                        // Each download report carries the current update task list along with the
                        // size counters.
                        downloadProgressResponse.UpdateTaskList = GetUpdateTaskList();


                        payload = downloadProgressResponse.ToJson();
                        percentage = msg_info.DownloadProgress.Percentage;
                        break;
                    case CURRENT_ACTION_TYPE.ActionType_Install:
                        progress = PROGRESS_TYPE.InstallProgress;
                        installProgressResponse = new InstallProgressResponse();
                        installProgressResponse.PackageID = msg_info.InstallProgress.PackageID;
                        installProgressResponse.DownloadNumber = msg_info.InstallProgress.DownloadNumber.ToString();
                        installProgressResponse.TotalNumber = msg_info.InstallProgress.TotalNumber.ToString();
                        installProgressResponse.UpdateTaskList = GetUpdateTaskList();
                        payload = installProgressResponse.ToJson();
                        percentage = msg_info.InstallProgress.Percentage;
                        break;
                    default:
                        LogUtil.Logger.Info("Exception: msg_info.CurrentActionType :" + msg_info.CurrentActionType.ToString());
                        break;
                }
                Response progressResponse = new Response
                {
                    ErrorCode = 0,
                    ErrorDesc = "Succeed",
                    Percentage = percentage,
                    Payload = payload,
                    Type = ResponseType.Immediate
                };
                // As with search progress, the cache is updated before the operation delegate
                // receives the response.
                SendSystemUpdateStatusResponse(progress, percentage.ToString(), null, downloadProgressResponse, installProgressResponse);
                this._downloadandinstalldelegate(progressResponse);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Formats one line per update as its title followed by the numeric reboot type, or "null"
        /// when the package has no reboot information; an empty array gives an empty string.
        /// </summary>
        private string GetUpdateListAsString(Update[] updates)
        {
            StringBuilder stringBuilder = new StringBuilder();
            string rebootType;

            foreach (Update update in updates)
            {
                if (update.Package.Reboot != null)
                {
                    rebootType = ((int)update.Package.Reboot.Type).ToString();
                }
                else
                {
                    rebootType = "null";
                }
                stringBuilder.AppendFormat("{0}[reboot type {1}]\r\n", update.Title, rebootType);
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Each list is logged with its length and formatted entries; a null list is skipped.
        /// </summary>
        private void LogDownloadAndInstallUpdatesInfo(Update[] DownloadOnlyList, Update[] InstallOnlyList, Update[] DownloadAndInstallList)
        {
            if (DownloadOnlyList != null)
            {
                LogUtil.Logger.Info(string.Format("DownloadOnly update list:\r\nlength: {0}\r\n{1}", DownloadOnlyList.Length, GetUpdateListAsString(DownloadOnlyList)));
            }
            if (InstallOnlyList != null)
            {
                LogUtil.Logger.Info(string.Format("InstallOnly update list:\r\nlength: {0}\r\n{1}", InstallOnlyList.Length, GetUpdateListAsString(InstallOnlyList)));
            }
            if (DownloadAndInstallList != null)
            {
                LogUtil.Logger.Info(string.Format("DownloadAndInstall update list:\r\nlength: {0}\r\n{1}", DownloadAndInstallList.Length, GetUpdateListAsString(DownloadAndInstallList)));
            }
        }

        /// <summary>
        /// Returns null unless cancel of automatic updates is supported and the schedule status is
        /// DownloadAndInstallInProgress, or progress is reported and the status is
        /// DownloadAndInstallCanceled. For example, isReportProgress false with status
        /// DownloadAndInstallCanceled gives null; otherwise a single option turning on the schedule
        /// status check is returned.
        /// </summary>
        private Action<SystemUpdateOptions>[] ConfigGetStatusOptions(bool isReportProgress)
        {
            Action<SystemUpdateOptions>[] options = null;
            if (EnvironmentManager.Instance.IsAutoUdpateCancelSupported)
            {
                if (GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateStatusManager.Instance.Status == GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateStatus.DownloadAndInstallInProgress || (isReportProgress && GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateStatusManager.Instance.Status == GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateStatus.DownloadAndInstallCanceled))
                {
                    options = new Action<SystemUpdateOptions>[]
                    {
                        SystemUpdateOptions.WithCheckScheduleUpdateStatus(true)
                    };
                }
            }
            return options;
        }
    }
}
