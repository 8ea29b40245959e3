/*
 * Runs the install side of the system update agent: it takes a list of package IDs, installs the
 * normal updates first, and then asks the user before installing updates that need a reboot or
 * shutdown. RunSearchAndInstall_PluginMigration intersects a requested ID list with the currently
 * available updates and hands the result to DownloadAndInstallAction. DownloadAndInstallAction
 * either installs everything after one confirmation (download-before-confirm mode) or splits the
 * list by reboot type and prompts in between. DownloadAndInstallUpdatesAndHandleResult wraps a
 * single install call, works out the combined reboot requirement from the per-package results, and
 * can start a delayed restart in the background. The methods share the instance fields
 * _triggerType and IsCheckingOrInstalling, which DownloadAndInstallAction sets on entry and clears
 * on exit.
 */
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Evritra.VantageService.Utilities.LogUtil;
using GarneVel.SystemUpdateAddin.Config;
using Microsoft.Win32.TaskScheduler;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Util;
using static Rendavan.Logic.ProgressThread;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;
using Rendavan.Environment;
using Newtonsoft.Json;
using System.Threading.Tasks.Dataflow;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using System.Runtime;
using System.Security.Cryptography.Pkcs;

namespace GarneVel.SystemUpdateAddin
{
    public partial class SystemUpdateAgent
    {
        /// <summary>
        /// Installs the subset of packageIds that the latest search reports as available, as a
        /// pending-task trigger; a null or empty list skips the search, but the instances-running
        /// flag is still cleared afterwards.
        /// </summary>
        private async Task RunSearchAndInstall_PluginMigration(IEnumerable<string> packageIds)
        {
            // Exceptions are only logged as a warning, so control always reaches the flag reset
            // below.
            try
            {
                if (packageIds != null && packageIds.Count() > 0)
                {
                    // Runs a fresh, parallel search so that only packages still offered now are
                    // installed, not stale IDs.
                    var updates = await SystemUpdate_GetAvailableUpdates(
                        new UpdateInformationRequest(), null, ExecuteType.Parallel, true, true);
                    // Keeps the order of the search results and drops every requested ID the
                    // search did not return; for example, requested {A, C} with available {A, B}
                    // gives {A}. If updates is null, candidate is null.
                    string[] candidate = updates?.UpdateInfo.Select(updateInfo => updateInfo.PackageID)
                         .Where(packageId => packageIds.Contains(packageId)).ToArray();
                    // Whether download happens before the confirmation prompt comes from the
                    // policy wrapper rather than from the caller.
                    await DownloadAndInstallAction(candidate, triggerType: TriggerType.PendingTask,
                        downloadBeforeConfirm: _ADPolicyAgentWrapper.DownloadBeforeConfirm);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("Error in RunSearchAndInstall_PluginMigration: " + e.Message);
            }
            // Runs after the try/catch on both the success and the failure path, because the catch
            // does not rethrow.
            Set_IsInstancesRunning(false);
        }

        /// <summary>
        /// Performs one download-and-install call, then rewrites the response's RebootNeeded from
        /// the per-package reboot types and may launch a delayed restart. Returns null if the
        /// install call throws, since the exception is logged and swallowed.
        /// </summary>
        private async Task<Tuple<DownloadAndInstallResponse, ThreadStatus>>  DownloadAndInstallUpdatesAndHandleResult(DownloadAndInstallRequest requestXml,
                                                                                                 uint sessionId, string clientId, Action<Response> intermediateResponseFunction,ConfirmOptions confirmOptions,bool isForContract = false)
        {
            // Marks the agent busy here; clearing the flag is left to the callers, such as
            // DownloadAndInstallAction.
            IsCheckingOrInstalling = true;

            // Stays null if the install call throws, and that null is what gets returned.
            Tuple<DownloadAndInstallResponse, ThreadStatus> updateResult = null;
            // Declared outside the try so that the finally block can see whether a delayed restart
            // was started.
            bool deferReqreboot = false;
            try
            {
                updateResult = await SystemUpdate_DownloadAndInstallUpdates(requestXml, sessionId, clientId, intermediateResponseFunction,confirmOptions);
                // Reboot flags are only recomputed when at least one result item came back;
                // otherwise the response's own RebootNeeded is left untouched.
                if (updateResult.Item1.UpdateResultItem != null && updateResult.Item1.UpdateResultItem.Length != 0)
                {
                    var pluginDataBase = new Dictionary<string, Update>();
                    var pluginIDAndNameTable = new Dictionary<Update, string>();

                    // Fills both dictionaries through ref; only the ID-to-Update map is used below
                    // to look up each result's reboot type.
                    PluginDataBase.Instance.GetPluginDataBase(ref pluginDataBase, ref pluginIDAndNameTable);

                    bool needReboot = false;
                    bool forceReboot = false;
                    bool suspendReboot = false;
                    bool rebootNeeded = false;

                    // The success marker that results are compared against depends on the
                    // environment's result format, so results written in the other format count as
                    // not successful.
                    string successStatusString = EnvironmentManager.Instance.IsShowRealResultSupported ?
                        UpateTaskListDataBase.GetStatusStringForResponse(UpdateTaskStatus.Success.ToString())
                        : DownloadInstallResult.Success.ToString();

                    // This implementation judge the deferred need reboot, don't move to TaskManagement util
                    foreach (var resultItem in updateResult.Item1.UpdateResultItem)
                    {
                        // Indexer lookup: a result whose package ID is missing from the plugin
                        // database throws here, which ends the loop and lands in the catch below
                        // with no reboot state applied.
                        Update update = pluginDataBase[resultItem.PackageID];
                        // The else-if chain lets each successful item set at most one flag, and a
                        // failed item sets none, whatever its reboot type.
                        if (update.Package.Reboot.Type == RebootType.Forced && resultItem.actionResult == successStatusString)
                        {
                            needReboot = true;
                        }
                        else if ((update.Package.Reboot.Type == RebootType.Manual || update.Package.Reboot.Type == RebootType.DelayForced) && resultItem.actionResult == successStatusString)
                        {
                            forceReboot = true;
                        }
                        else if (update.Package.Reboot.Type == RebootType.Suspend && resultItem.actionResult == successStatusString)
                        {
                            suspendReboot = true;
                        }
                    }
                    // A delayed restart is only planned when some Forced update succeeded, and
                    // either no Manual or DelayForced update succeeded or the install response
                    // already asked for a reboot. For example, Forced success plus Manual success
                    // with response RebootNeeded=false gives true && (false || false) = false.
                    // This must read RebootNeeded before the next lines overwrite it.
                    deferReqreboot = needReboot && (!forceReboot || updateResult.Item1.RebootNeeded);
                    // Any successful update of the Forced, Manual, DelayForced or Suspend types
                    // makes the overall result need a reboot.
                    rebootNeeded = needReboot || forceReboot || suspendReboot;
                    updateResult.Item1.RebootNeeded = rebootNeeded;
                    // Publishes the same value to agent state that was just written into the
                    // response.
                    SetRebootNeeded(rebootNeeded);
                }

                if (deferReqreboot)
                {
                    // Set before the background task starts so that other code sees the restart as
                    // running right away.
                    _isDelayedRestartRunning = true;
                    // Copies the trigger type now, because DownloadAndInstallAction resets
                    // _triggerType to Unknown in its finally block, possibly before the background
                    // task reads it.
                    var phase = this._triggerType;
                    // Not awaited: the method returns the install result while the delayed restart
                    // continues on its own task.
                    Task.Factory.StartNew(()=>DelayedRestart(phase));
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("DownloadAndInstallUpdatesAndHandleResult exception: " + e.ToString());
            }
            finally
            {
                // When a delayed restart was launched, the instances-running flag is left set
                // here; otherwise contract callers get it cleared even after an exception.
                if (!deferReqreboot && isForContract)
                {
                    Set_IsInstancesRunning(false);
                }
            }
            return updateResult;
        }

        /// <summary>
        /// Installs the given package IDs in one of two ways, depending on downloadBeforeConfirm,
        /// and turns the user's answer into an install, a defer task, a later task, or a
        /// cancellation. Exceptions are logged and swallowed.
        /// </summary>
        public async Task DownloadAndInstallAction(string[] updatelist,
            bool supportDefer = false, bool supportLater = false, Action<SystemUpdateOptions>[] systemUpdateOptions = null, bool autoClose = false,
            TriggerType triggerType = TriggerType.Unknown, bool isForContract = false, bool downloadBeforeConfirm = false)
        {
            try
            {
                // Unknown means "keep whatever trigger type is already set"; only a known type
                // overrides it, and only that case is reset in the finally block.
                if (triggerType != TriggerType.Unknown)
                {
                    _triggerType = triggerType;
                }
                LogUtil.Logger.Info($"Starting DownloadAndInstallAction supportDefer: {supportDefer}, supportLater: {supportLater}, autoClose: {autoClose}");

                // Falls back to default options when none are given, so options is used below
                // without a null check.
                SystemUpdateOptions options = SystemUpdateOptions.ConfigOptionsOrDefault(systemUpdateOptions);

                bool hasForceReboot_forceShutdownUpdates = false;
                bool hasNormalUpdates = false;
                bool hasForceReboot_forceShutdownUpdates_Failed = false;
                string[] hasNormalUpdates_Failed = null;
                string[] remainList = null;

                // Sorts updatelist by reboot type: the returned map is keyed by package ID, the
                // normal updates come back in hasNormalUpdates_Failed, and the flags report which
                // kinds are present.
                var AvailableupdateList = SeparateListByRebootType(updatelist, 
                    ref hasNormalUpdates_Failed, ref hasForceReboot_forceShutdownUpdates_Failed, ref hasForceReboot_forceShutdownUpdates, ref hasNormalUpdates);

                if (downloadBeforeConfirm)
                {
                    // Keeps updatelist's order while dropping IDs that are not in the returned
                    // map.
                    string[] forceReboot_forceShutdownUpdatelist = System.Linq.Enumerable.ToArray(
                        System.Linq.Enumerable.Where(updatelist, AvailableupdateList.ContainsKey));
                    ConfirmOptions confirmOptions = new ConfirmOptions
                    {
                        SupportDefer = supportDefer,
                        SupportLater = supportLater,
                        AutoClose = autoClose,
                        ShowRebootDelayed = hasForceReboot_forceShutdownUpdates_Failed && IsVantageSupportRebootDelayed(),
                        AvailableUpdateList = null,
                        AppName = UpateTaskListDataBase.Instance.GetUpdateTaskAppName(),
                        DetectDND = _triggerType != TriggerType.SUHelper && _triggerType != TriggerType.PendingTask && _triggerType != TriggerType.RunonceTask,
                        CancelScheduleUpdateHandler = options.CancelScheduledDownloadAndInstallHandler,
                    };
                    // This path makes only one install call and never reaches the reboot prompt or
                    // the task-list cleanup of the other branch.
                    await DownloadAndInstallUpdatesByList(forceReboot_forceShutdownUpdatelist, confirmOptions);
                }
                else
                {
                    // Starts as Success, so when there are no normal updates the flow goes
                    // straight on to the reboot-type updates.
                    ThreadStatus result = ThreadStatus.Success;
                    if (hasNormalUpdates_Failed != null && hasNormalUpdates_Failed.Length > 0)
                    {
                        LogUtil.Logger.Info("Start to download and install normal updates");
                        // Normal updates are installed first and without a prompt; only their
                        // thread status is kept, to detect a cancel.
                        result = await DownloadAndInstallUpdatesByList(hasNormalUpdates_Failed);
                    }

                    // If the user cancels during the normal updates, nothing else runs: no reboot
                    // prompt, no defer or later task, and no task-list cleanup; the agent is no
                    // longer busy.
                    if (result == ThreadStatus.Cancel)
                    {
                        IsCheckingOrInstalling = false;
                        return;
                    }

                    List<string> updatelistList = new List<string>();
                    // remainList is updatelist minus the normal updates, in the original order;
                    // for example, {A, B, C} with normal {A} gives {B, C}.
                    foreach (string update in updatelist)
                    {
                        if (hasNormalUpdates_Failed == null || !hasNormalUpdates_Failed.Contains(update))
                        {
                            updatelistList.Add(update);
                        }
                    }
                    remainList = updatelistList.ToArray();

                    // UnExpected is the value if no dialog is shown.
                    SUMessageBox.Win32DialogResult dialogResult = SUMessageBox.Win32DialogResult.UnExpected;

                    // The reboot-delayed prompt is used only when the separation found the
                    // relevant updates and the delayed-reboot feature is supported; otherwise the
                    // plain prompt in the else branch is used.
                    if (hasForceReboot_forceShutdownUpdates_Failed && IsVantageSupportRebootDelayed())
                    {
                        dialogResult = IsContinueAfterPopNotifyMessageBox(remainList, AvailableupdateList, supportDefer, UpateTaskListDataBase.Instance.GetUpdateTaskAppName(),
                            _triggerType == TriggerType.SUHelper || _triggerType == TriggerType.PendingTask || _triggerType == TriggerType.RunonceTask ? false : true, supportLater, autoClose, true);

                        // The click metric is sent before the result is acted on, so it is
                        // recorded for every answer, including cancels.
                        SendMetricClickRebootNotification(dialogResult, supportLater);

                        // Only OK_YES installs; every other answer falls through to the task-list
                        // cleanup at the end of the else branch.
                        if (dialogResult == SUMessageBox.Win32DialogResult.OK_YES)
                        {
                            if (supportDefer)
                            {
                                _DeferUpdatesAgent?.Clear();
                                // Besides clearing the in-memory defer agent, this branch also
                                // deletes the scheduled defer task.
                                ConfigScheduleTaskSubscription.Execute("DELETEDEFER");
                            }
                            // The filtered list is checked for null or empty below before anything
                            // is installed.
                            remainList = FilterRebootDelayedPackageIfNoACadapter(remainList, AvailableupdateList);
                            if (UpateTaskListDataBase.Instance.GetIsLaunchVantage())
                            {
                                // Launched only when the task-list database asks for it; the URI
                                // is passed through as given.
                                LaunchVantageWithParameter("evritra-companion:PARAM?featureId=E40B12CE-C5DD-4571-BBC6-7EA5879A8472&action=showstatus");
                            }
                            if (remainList != null && remainList.Length != 0)
                            {
                                await DownloadAndInstallUpdatesByList(remainList);
                            }
                        }
                        else
                        {
                            // Later creates a defer task when deferring is supported and a later
                            // task otherwise; a Later from a timeout always creates a later task.
                            if (dialogResult == SUMessageBox.Win32DialogResult.Later)
                            {
                                LogUtil.Logger.Info($"User selected Later");
                                if (supportDefer)
                                {
                                    CreateDeferTask(true);
                                }
                                else
                                {
                                    CreateLaterTask();
                                }
                            }
                            else if (dialogResult == SUMessageBox.Win32DialogResult.Timeout_Later)
                            {
                                LogUtil.Logger.Info($"Dialog auto closed with Later selected");
                                CreateLaterTask();
                            }
                            else if (dialogResult == SUMessageBox.Win32DialogResult.Timeout_Cancel)
                            {
                                LogUtil.Logger.Info($"Dialog auto closed with Cancel selected");
                            }
                            else
                            {
                                // Every other answer, including a dialog closed without a choice,
                                // counts as a cancellation.
                                LogUtil.Logger.Info("User cancelled installation");
                                if (dialogResult == SUMessageBox.Win32DialogResult.CanceledForDND)
                                {
                                    LogUtil.Logger.Info("Update cancelled as notifications are not allowed.");
                                    NewMetricCollection.UpdateCanceledInDNDMode();
                                    // Only a defer-task trigger is rescheduled after a Do Not
                                    // Disturb cancel, so that the deferred install is tried again.
                                    if (_triggerType == TriggerType.DeferTask)
                                    {
                                        CreateLaterTask();
                                    }

                                    var pluginDatabase = new Dictionary<string, Update>();
                                    var pluginIDAndNameTable = new Dictionary<Update, string>();
                                    PluginDataBase.Instance.GetPluginDataBase(ref pluginDatabase, ref pluginIDAndNameTable);
                                    List<Update> remainUpdateList = new List<Update>();
                                    foreach (string packageId in remainList)
                                    {
                                        // Unlike the lookup in
                                        // DownloadAndInstallUpdatesAndHandleResult, unknown IDs
                                        // are skipped here instead of throwing.
                                        if (pluginDatabase.ContainsKey(packageId))
                                        {
                                            remainUpdateList.Add(pluginDatabase[packageId]);
                                        }
                                    }
                                    // set current update id and report cancel in DND mode for each update
                                    KeyProcessLogger.Instance.SetCurrentUpdatePhase(UpdatePhase.Install);
                                    // Phase and sub-phase are set once, before the loop, so that
                                    // every failure below is recorded as a Do Not Disturb cancel
                                    // at install start.
                                    KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.InstallStart_DND);
                                    foreach (Update update in remainUpdateList)
                                    {
                                        // The current package must be set before LogFailInfo so
                                        // that each failure is attached to its own update.
                                        KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(update.Id, update.Source,
                                            update.Package.Reboot.Type, update.Package.Version, update.Title);
                                        KeyProcessLogger.Instance.LogFailInfo("The update was canceled because the OS is in Do Not Disturb mode.");
                                    }
                                }
                            }

                            // Runs for every non-OK answer, including Later; the handler comes
                            // from the caller's options.
                            if (options.CancelScheduledDownloadAndInstallHandler != null)
                            {
                                options.CancelScheduledDownloadAndInstallHandler();
                            }

                            // Removes the remaining IDs from the pending task list, then notifies
                            // listeners of the changed list.
                            UpateTaskListDataBase.Instance.UpdateUpdateTaskListByRemovelist(remainList);
                            UpateTaskListDataBase.Instance.CheckAndNotify();
                        }
                    }
                    else
                    {
                        // With nothing left after the normal updates, no prompt is shown and no
                        // cleanup runs.
                        if (remainList != null && remainList.Length != 0)
                        {
                            LogUtil.Logger.Info("Start to download and install force reboot or force shutdown updates");
                            dialogResult = IsContinueAfterPopNotifyMessageBox(remainList, AvailableupdateList, supportDefer, UpateTaskListDataBase.Instance.GetUpdateTaskAppName(),
                                                        _triggerType == TriggerType.SUHelper || _triggerType == TriggerType.PendingTask || _triggerType == TriggerType.RunonceTask ? false : true, supportLater, autoClose, true);

                            SendMetricClickRebootNotification(dialogResult, supportLater);

                            if (dialogResult == SUMessageBox.Win32DialogResult.OK_YES)
                            {
                                if (supportDefer)
                                {
                                    // This branch only clears the in-memory defer agent; it does
                                    // not delete the scheduled defer task.
                                    _DeferUpdatesAgent?.Clear();
                                }
                                // Installs the whole remaining list with no AC-adapter filtering,
                                // unlike the reboot-delayed branch.
                                await DownloadAndInstallUpdatesByList(remainList);
                            }
                            else
                            {
                                if (dialogResult == SUMessageBox.Win32DialogResult.Later)
                                {
                                    LogUtil.Logger.Info($"User selected Later");
                                    if (supportDefer)
                                    {
                                        CreateDeferTask(true);
                                    }
                                    else
                                    {
                                        CreateLaterTask();
                                    }
                                }
                                else if (dialogResult == SUMessageBox.Win32DialogResult.Timeout_Later)
                                {
                                    LogUtil.Logger.Info($"Dialog auto closed with Later selected");
                                    CreateLaterTask();
                                }
                                else if (dialogResult == SUMessageBox.Win32DialogResult.Timeout_Cancel)
                                {
                                    LogUtil.Logger.Info($"Dialog auto closed with Cancel selected");
                                }
                                else
                                {
                                    LogUtil.Logger.Info("User cancelled installation");
                                    if (dialogResult == SUMessageBox.Win32DialogResult.CanceledForDND)
                                    {
                                        LogUtil.Logger.Info("Update cancelled as notifications are not allowed.");
                                        NewMetricCollection.UpdateCanceledInDNDMode();
                                        // Same handling as the reboot-delayed branch: a defer-task
                                        // trigger is rescheduled after a Do Not Disturb cancel.
                                        if (_triggerType == TriggerType.DeferTask)
                                        {
                                            CreateLaterTask();
                                        }

                                        // set current update id and report cancel in DND mode for each update
                                        KeyProcessLogger.Instance.SetCurrentUpdatePhase(UpdatePhase.Install);
                                        KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.InstallStart_DND);

                                        var pluginDatabase = new Dictionary<string, Update>();
                                        var pluginIDAndNameTable = new Dictionary<Update, string>();
                                        // Builds the Update list for the remaining IDs, skipping
                                        // IDs the plugin database does not know.
                                        PluginDataBase.Instance.GetPluginDataBase(ref pluginDatabase, ref pluginIDAndNameTable);
                                        List<Update> remainUpdateList = new List<Update>();
                                        foreach (string packageId in remainList)
                                        {
                                            if (pluginDatabase.ContainsKey(packageId))
                                            {
                                                remainUpdateList.Add(pluginDatabase[packageId]);
                                            }
                                        }
                                        foreach (Update update in remainUpdateList)
                                        {
                                            // Sets the package before logging its failure, so that
                                            // each Do Not Disturb cancel is attributed to the
                                            // right update.
                                            KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(update.Id, update.Source,
                                                update.Package.Reboot.Type, update.Package.Version, update.Title);
                                            KeyProcessLogger.Instance.LogFailInfo("The update was canceled because the OS is in Do Not Disturb mode.");
                                        }
                                    }
                                }

                                if (options.CancelScheduledDownloadAndInstallHandler != null)
                                {
                                    options.CancelScheduledDownloadAndInstallHandler();
                                }

                                // Cleanup for non-OK answers: the remaining IDs leave the task
                                // list and listeners are notified.
                                UpateTaskListDataBase.Instance.UpdateUpdateTaskListByRemovelist(remainList);
                                UpateTaskListDataBase.Instance.CheckAndNotify();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, and the exception is not rethrown, so the busy flag
                // below is still cleared.
                LogUtil.Logger.Info("DownloadAndInstallAction exception: " + e.Message.ToString());
            }
            finally
            {
                if (triggerType != TriggerType.Unknown)
                {
                    // Restores the trigger type only when this call set it, so a caller that
                    // passed Unknown keeps the existing value.
                    _triggerType = TriggerType.Unknown;
                }
            }

            // Runs after both normal completion and a caught exception; only the early return on
            // cancel clears the flag separately.
            IsCheckingOrInstalling = false;
        }
    }
}
