/*
 * Runs the update work that a scheduled task event triggers, plus a helper that installs a given
 * list of packages. OnScheduleEvent compares the event name, case-insensitively, with the weekly,
 * defer, run-once and pending-once task names. It returns early when the machine is
 * LDM-controlled, no host application is installed, another instance stays busy, or the run-once
 * task is disabled. Otherwise it deletes the one-shot task, checks the update task list, and then
 * either replays a stored deferral request or calls SearchAndDownloadInstallUpdates. That method
 * holds the shared _triggerType and keep-alive for the whole search, filters the results and
 * passes them to DownloadAndInstallByParam.
 */
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using GarneVel.SystemUpdateAddin.Config;
using GarneVel.SystemUpdateAddin.Defer;
using GarneVel.SystemUpdateAddin.ScheduleUpdate;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Logic;
using Rendavan.UpdateHistory;
using Rendavan.Util;
using Telrevex.Util;
using Telrevex.Util.Enum;

namespace GarneVel.SystemUpdateAddin
{
    public partial class SystemUpdateAgent
    {
        /// <summary>
        /// Builds one Item per package ID, each with the DownloadAndInstall action, and sends them
        /// in a single request. It returns the ThreadStatus half of the result tuple, or the
        /// default status when the list is null or empty, the call throws, or the tuple is null.
        /// </summary>
        private async Task<ProgressThread.ThreadStatus> DownloadAndInstallUpdatesByList(string[] updatelist, Config.ConfirmOptions confirmOptions)
        {
            ProgressThread.ThreadStatus result = default(ProgressThread.ThreadStatus);
            try
            {
                // A null or empty list sends nothing, so the default status set above is returned.
                if (updatelist != null && updatelist.Length != 0)
                {
                    ArrayList arrayLists = new ArrayList();
                    string[] strArrays = updatelist;
                    for (int i = 0; i < strArrays.Length; i++)
                    {
                        Item item = new Item()
                        {
                            PackageID = strArrays[i]
                        };
                        SystemUpdateAgent.DownloadInstallAciton downloadAndInstall = SystemUpdateAgent.DownloadInstallAciton.DownloadAndInstall;
                        // The action is stored as the enum member's name string, not its numeric
                        // value.
                        item.action = downloadAndInstall.ToString();
                        arrayLists.Add(item);
                    }
                    DownloadAndInstallRequest downloadAndInstallRequest = new DownloadAndInstallRequest();
                    // ToArray(typeof(Item)) builds a typed Item[] from the untyped ArrayList, so
                    // the as cast gets a real array and not null.
                    downloadAndInstallRequest.UpdateItem = arrayLists.ToArray(typeof(Item)) as Item[];
                    // Progress responses go to IgnoreResponse; only Item2 of the returned tuple is
                    // used below.
                    Tuple<DownloadAndInstallResponse, ProgressThread.ThreadStatus> tuples = await this.DownloadAndInstallUpdatesAndHandleResult(downloadAndInstallRequest, 0u, null, new Action<Evritra.VantageService.Utilities.Contract.Response>(this.IgnoreResponse), false, confirmOptions);
                    if (tuples != null)
                    {
                        result = tuples.Item2;
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is logged and swallowed, so the caller only sees the default
                // status.
                LogUtil.Logger.Info(string.Concat("DownloadAndInstallUpdatesByList exception: ", exception.ToString()));
            }
            ProgressThread.ThreadStatus threadStatu = result;
            return threadStatu;
        }

        /// <summary>
        /// Entry point for a fired scheduled task. The normal end and some early exits clear the
        /// running flag, cancel keep-alive, stop the schedule status and unload the addin; several
        /// early returns skip part or all of that.
        /// </summary>
        public async Task OnScheduleEvent(string scheduleEventName)
        {
            LogUtil.Logger.Info(string.Concat("OnScheduleEvent() Start:", scheduleEventName));
            try
            {
                this.SetMetricsPreference();
                // On an LDM-controlled machine, the weekly event or a defer event not created by
                // LDM is dropped. The LDM schedule task, the defer settings and the defer task are
                // removed, and the method returns without the closing cleanup.
                if (scheduleEventName.ToLowerInvariant() == ConfigScheduleTaskSubscription.WeeklyTaskName.ToLowerInvariant() || (scheduleEventName.ToLowerInvariant() == ConfigScheduleTaskSubscription.DeferTaskName.ToLowerInvariant() && !this.IsDeferTaskCreatedByLDM()))
                {
                    if (EnvironmentManager.Instance.IsControlledByLDM())
                    {
                        this._ScheduleUpdateAgent?.DeleteScheduleTaskForLDM();
                        this._DeferUpdatesAgent?.ClearDeferSettings();
                        this._ScheduleUpdateAgent?.DeleteDeferTask();
                        return;
                    }
                }
                // Only applies when not LDM-controlled: with none of the three host applications
                // present, a metric is sent, the running flag cleared and the addin unloaded.
                if (!EnvironmentManager.Instance.IsControlledByLDM() && !EnvironmentUtilities.IsVantageInstalled() && !EnvironmentUtilities.IsVantageLEInstalled() && !EnvironmentUtilities.IsBaiyingInstalled())
                {
                    LogUtil.Logger.Info("OnScheduleEvent: Vantage not installed!");
                    this.SendMetricWhenScheduleTaskDidNotRun("SUAddin - OnScheduleEvent: Vantage not installed! error while starting schedule task");
                    this.Set_IsInstancesRunning(false);
                    this.UnloadAddin(false);
                    return;
                }
                if (scheduleEventName.ToLowerInvariant() == ConfigScheduleTaskSubscription.PendingUpdateOnceTaskName.ToLowerInvariant())
                {
                    // The pending-once task is deleted as soon as it fires. The event still goes
                    // on, but the search branch below excludes this name.
                    ConfigScheduleTaskSubscription.Execute(new string[] { "DELETE_PENDING_ONCE" });
                }
                // Case-insensitive compare, like the checks on the other task names; the
                // first-time flag is set when the name matches the run-once task.
                if (scheduleEventName.ToLowerInvariant() == ConfigScheduleTaskSubscription.OnceTaskName.ToLowerInvariant())
                {
                    // SearchAndDownloadInstallUpdates reads this static flag and resets it to
                    // false. While it is true, supportLater, autoClose and downloadBeforeConfirm
                    // below all become false.
                    EnvironmentManager.IsFirstTimeScheduler = true;
                }
                bool isRunning = this.Get_IsInstancesRunning();
                if (isRunning)
                {
                    // Polls up to five times, 60000 ms apart. If another instance is still running
                    // after about five minutes, a metric is sent and the method returns without
                    // cleanup.
                    int maxAttempts = 5;
                    int attempt = 0;
                    while (isRunning && attempt < maxAttempts)
                    {
                        LogUtil.Logger.Info(string.Format("OnScheduleEvent: instances is running! waiting it finished. Attempt: {0}", attempt));
                        attempt++;
                        await Task.Delay(60000);
                        isRunning = this.Get_IsInstancesRunning();
                    }
                    if (isRunning)
                    {
                        LogUtil.Logger.Info("OnScheduleEvent: instances is still running!");
                        this.SendMetricWhenScheduleTaskDidNotRun("SUAddin - OnScheduleEvent: instances is still running! error while starting schedule task");
                        return;
                    }
                    LogUtil.Logger.Info("OnScheduleEvent: instances finish running");
                }
                // Pairs with OnScheduleUpdateStop at the end and in the early returns that call
                // it.
                ScheduleUpdateStatusManager.Instance.OnScheduleUpdateStart();
                if (scheduleEventName.ToLowerInvariant() == ConfigScheduleTaskSubscription.DeferTaskName.ToLowerInvariant())
                {
                    // The defer task is removed once it fires. The run-once task is removed below,
                    // but only when it is not disabled.
                    ConfigScheduleTaskSubscription.Execute(new string[] { "DELETEDEFER" });
                }
                else if (scheduleEventName.ToLowerInvariant() == ConfigScheduleTaskSubscription.OnceTaskName.ToLowerInvariant())
                {
                    // A disabled run-once task gets its scheduled-task status updated, and the
                    // addin exits before any search.
                    if (SystemUpdateAgent.IsRunOnceTaskDisabled())
                    {
                        this.SendMetricWhenScheduleTaskDidNotRun("SUAddin - OnScheduleEvent: IsRunOnceTaskDisabled returned true!");
                        this.Set_IsInstancesRunning(false);
                        ConfigScheduleTaskSubscription.UpdateRunOnceScheduledTaskStatus();
                        ScheduleUpdateStatusManager.Instance.OnScheduleUpdateStop();
                        this.UnloadAddin(false);
                        return;
                    }
                    ConfigScheduleTaskSubscription.Execute(new string[] { "DELETEONCE" });
                }
                // Tags later metric events as triggered by the scheduler.
                MetricEventFactory.LaunchMode = MetricEventFactory.Constants.Trigger.Scheduler.ToString();
                // Keep-alive covers the long search and install and is cancelled at the end.
                AddinEnvironment.RequestKeepAlive();
                // The options are built once and shared by the task-list check and the search.
                System.Action<SystemUpdateOptions>[] systemUpdateOptions = this.GetScheduleUpdateOptions();
                await this.CheckUpdateTasklist(systemUpdateOptions);
                // A defer task created by LDM replays the stored install request under the LDM
                // client id. The request is read into a local first because the deferral context
                // is cleared before the install starts.
                if (scheduleEventName.ToLowerInvariant() == ConfigScheduleTaskSubscription.DeferTaskName.ToLowerInvariant() && this.IsDeferTaskCreatedByLDM())
                {
                    DownloadAndInstallRequest downloadAndInstallRequest = DeferralContext.Instance().Data.downloadAndInstallRequest;
                    DeferralContext.Instance().Clear();
                    await this.DownloadAndInstallUpdatesAndHandleResult(downloadAndInstallRequest, 0u, CLIENTID_LDM, null, true, null);
                }
                else if (UpateTaskListDataBase.Instance.GetUpdateTaskStage() == UpdateTaskStage.Idel.ToString() && scheduleEventName.ToLowerInvariant() != ConfigScheduleTaskSubscription.PendingUpdateOnceTaskName.ToLowerInvariant())
                {
                    bool supportDefer = this.IsDeferSupported(scheduleEventName);
                    SystemUpdateAgent.TriggerType triggerType = SystemUpdateAgent.TriggerType.Unknown;
                    if (scheduleEventName.ToLowerInvariant() == ConfigScheduleTaskSubscription.WeeklyTaskName.ToLowerInvariant())
                    {
                        triggerType = SystemUpdateAgent.TriggerType.AutoUpdate;
                        // A weekly task that has already run does the full cleanup and returns.
                        if (this.WeeklyTaskHasRun())
                        {
                            LogUtil.Logger.Info("The weekly task has already run");
                            this.Set_IsInstancesRunning(false);
                            this.CancelKeepAlive();
                            ScheduleUpdateStatusManager.Instance.OnScheduleUpdateStop();
                            this.UnloadAddin(false);
                            return;
                        }
                        // The weekly run yields to an existing defer task, and
                        // OnScheduleEventFinished handles the exit.
                        if (this._ScheduleUpdateAgent.IsDeferTaskExist())
                        {
                            LogUtil.Logger.Info("The weekly task will not run because the defer task exists");
                            this.OnScheduleEventFinished();
                            return;
                        }
                    }
                    else if (scheduleEventName.ToLowerInvariant() == ConfigScheduleTaskSubscription.DeferTaskName.ToLowerInvariant())
                    {
                        triggerType = SystemUpdateAgent.TriggerType.DeferTask;
                    }
                    else if (scheduleEventName.ToLowerInvariant() == ConfigScheduleTaskSubscription.OnceTaskName.ToLowerInvariant())
                    {
                        triggerType = SystemUpdateAgent.TriggerType.RunonceTask;
                    }
                    // Stores the local start time in the sortable "s" format, which has no
                    // time-zone part.
                    new RegistryUtil.RegistryHelper().WriteValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Evritra\\SystemUpdateAddin", "LastScheduleRunning", DateTime.Now.ToString("s"), false, RegistryUtil.RegistryValueType.REG_SZ);
                    bool supportLater = !EnvironmentManager.IsFirstTimeScheduler;
                    // autoClose needs a non-first-time run and either no defer agent or a
                    // DeferUpdateEnabled with no value. For example, a weekly run with a null
                    // defer agent gives supportLater true and autoClose true.
                    bool autoClose = !EnvironmentManager.IsFirstTimeScheduler && (this._DeferUpdatesAgent == null || !this._DeferUpdatesAgent.DeferUpdateEnabled.HasValue);
                    // downloadBeforeConfirm comes from the AD policy, but only on a non-first-time
                    // run.
                    await this.SearchAndDownloadInstallUpdates(ExecuteType.AutoUpdateForScheduler, null, supportDefer, systemUpdateOptions, null, null, supportLater, triggerType, autoClose, !EnvironmentManager.IsFirstTimeScheduler && this._ADPolicyAgentWrapper.DownloadBeforeConfirm);
                }
            }
            catch (Exception exception)
            {
                string message = string.Format("Exception while handling OnScheduleEvent:  \r\n exception info:{0}", exception.ToString());
                LogUtil.Logger.Info(message);
                this.SendMetricWhenScheduleTaskDidNotRun(string.Concat("SUAddin - OnScheduleEvent: General Exception - ", message));
            }
            this.Set_IsInstancesRunning(false);
            this.CancelKeepAlive();
            ScheduleUpdateStatusManager.Instance.OnScheduleUpdateStop();
            this.UnloadAddin(false);
        }

        /// <summary>
        /// Records the trigger type, builds the update task list in the way that suits the execute
        /// type, gets the available updates, and drops packages already found in update history. It
        /// then sets the status for an empty result and hands off to DownloadAndInstallByParam. The
        /// finally block always resets _triggerType to Unknown and cancels keep-alive, even on the
        /// scheduler's early return.
        /// </summary>
        public async Task SearchAndDownloadInstallUpdates(ExecuteType executeType, string clientId, bool supportDefer, System.Action<SystemUpdateOptions>[] systemUpdateOptions, AutoUpdateRequest autoUpdateRequest, string DockId, bool supportLater, SystemUpdateAgent.TriggerType triggerType, bool autoClose, bool downloadBeforeConfirm)
        {
            this._triggerType = triggerType;
            try
            {
                try
                {
                    AddinEnvironment.RequestKeepAlive();
                    EnvironmentUtilities.ExecuteType = executeType;
                    LogUtil.Logger.Info(string.Concat(executeType.ToString(), " Search and DownloadInstallUpdates start!"));
                    // isNeedPatch stays true except for a command-line request that carries any
                    // filter.
                    bool isNeedPatch = true;
                    if (executeType == ExecuteType.UserActionBeforeReboot)
                    {
                        UpateTaskListDataBase.Instance.CreateUpdateTaskListBeforeDockUpdate();
                    }
                    else if (executeType == ExecuteType.AutoUpdateForScheduler)
                    {
                        ScheduleUpdate.ScheduleUpdateXML.SchedulePackageType spt = ScheduleUpdate.ScheduleUpdateXML.SchedulePackageType.Critical;
                        string packageType = spt.ToString();
                        ScheduleUpdate.ScheduleUpdateXML.RecommendedSwitch rs = ScheduleUpdate.ScheduleUpdateXML.RecommendedSwitch.ON;
                        string recommendedInstallSwitch = rs.ToString();
                        Dictionary<string, ScheduleUpdate.ScheduleUpdateXML.PackageTypeSwitch> packageTypeSwitchMap = new Dictionary<string, ScheduleUpdate.ScheduleUpdateXML.PackageTypeSwitch>();
                        // Critical and ON are only starting values, passed by ref so the check can
                        // replace them. When it says no run is needed, the stage goes back to Idel
                        // and the method returns, skipping the end log.
                        if (!this.IsNeedSchedulerAndGetSchedulerInfo(ref packageType, ref recommendedInstallSwitch, packageTypeSwitchMap, EnvironmentManager.IsFirstTimeScheduler))
                        {
                            UpateTaskListDataBase.Instance.SetUpdateTaskStage(UpdateTaskStage.Idel);
                            return;
                        }
                        else
                        {
                            UpateTaskListDataBase.Instance.CreatUpateTaskListBeforeSchedulerSearch(EnvironmentManager.IsFirstTimeScheduler);
                            // The first-time flag is cleared only after the task list has been
                            // created with it.
                            EnvironmentManager.IsFirstTimeScheduler = false;
                        }
                    }
                    else if (executeType == ExecuteType.AutoUpdateCommandLine)
                    {
                        string appName = this.GetAppNameFromClientId(clientId);
                        UpateTaskListDataBase.Instance.CreatUpateTaskListBeforeCmdAutoUpdate(appName);
                        // A non-empty Include, Exclude, RebootType or PackageType array on the
                        // request turns off isNeedPatch.
                        if ((autoUpdateRequest != null && autoUpdateRequest.Include != null && autoUpdateRequest.Include.Length > 0) || (autoUpdateRequest != null && autoUpdateRequest.Exclude != null && autoUpdateRequest.Exclude.Length > 0) || (autoUpdateRequest != null && autoUpdateRequest.RebootType != null && autoUpdateRequest.RebootType.Length > 0) || (autoUpdateRequest != null && autoUpdateRequest.PackageType != null && autoUpdateRequest.PackageType.Length > 0))
                        {
                            isNeedPatch = false;
                        }
                    }
                    LogUtil.Logger.Info("start to get available updates");
                    // The request uses the current user's language.
                    UpdateInformationResponse updates = await this.SystemUpdate_GetAvailableUpdates(new UpdateInformationRequest
                    {
                        Language = this.GetCurrentUserLanguage()
                    }, new System.Action<Evritra.VantageService.Utilities.Contract.Response>(this.IgnoreResponse), executeType, isNeedPatch, true);
                    Dictionary<string, DetailedUpdateHistory> detailedUpdateMap = null;
                    // Command-line runs keep packages installed last time; the other execute types
                    // remove them by using the history map.
                    if (executeType != ExecuteType.AutoUpdateCommandLine)
                    {
                        detailedUpdateMap = UpdateHistoryRecorder.Instance.GetUpdateHistoryMap();
                        if (detailedUpdateMap != null)
                        {
                            this.RemoveInstalledLastTimePackage(updates, detailedUpdateMap);
                        }
                    }
                    // An empty result that reports SUCCESS is relabelled NO_UPDATES_AVAILABLE.
                    // Both statuses are the enum's numeric value as a decimal string, and any
                    // other status is left unchanged.
                    if (updates.UpdateInfo == null || updates.UpdateInfo.Length == 0)
                    {
                        if (updates.Status == Convert.ToUInt32(ProgressThread.ResultStatus.SUCCESS).ToString())
                        {
                            updates.Status = Convert.ToUInt32(ProgressThread.ResultStatus.NO_UPDATES_AVAILABLE).ToString();
                        }
                    }
                    if (executeType == ExecuteType.UserActionBeforeReboot)
                    {
                        // Only the before-reboot dock path passes the results and DockId to
                        // HandleDockWMI.
                        this.HandleDockWMI(updates, DockId);
                    }
                    await this.DownloadAndInstallByParam(executeType, supportDefer, updates, systemUpdateOptions, autoUpdateRequest, supportLater, autoClose, downloadBeforeConfirm);
                }
                catch (Exception exception)
                {
                    // Errors are logged and swallowed, so the end log below is still written.
                    LogUtil.Logger.Info("SearchAndDownloadInstallUpdates exception: " + exception.ToString());
                }
            }
            finally
            {
                // Resetting here makes _triggerType describe only the run in progress, even when
                // the run fails.
                this._triggerType = SystemUpdateAgent.TriggerType.Unknown;
                this.CancelKeepAlive();
            }
            LogUtil.Logger.Info(string.Concat(executeType.ToString(), " Search and DownloadInstallUpdates end!"));
        }
    }
}
