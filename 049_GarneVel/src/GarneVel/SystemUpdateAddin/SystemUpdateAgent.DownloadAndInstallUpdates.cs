/*
 * Turns a download-and-install request, given as package IDs paired with action names, into plugin
 * controller runs and then reports a result for each package. DownloadAndInstallUpdates sorts the
 * IDs into download-only, install-only and download-and-install sets using the plugin database.
 * For the client whose app name matches CURRENT_LDM_APP_NAME, it may show a prompt first and, if
 * the prompt is declined, defer instead. StartDownLoadAndInstall then splits the install IDs by
 * reboot type, filters them, and runs the controller with or without a confirmation callback.
 * Afterwards the task-list database is read back to build result items, the overall status and the
 * reboot flag. State is shared through singletons (task-list database, plugin database, deferral
 * context), the defer agent and the _downloadandinstalldelegate field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Threading.Tasks;
using System.IO;
using Evritra.Modern.Contracts;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using GarneVel.SystemUpdateAddin.Config;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Logic;
using Rendavan.Util;
using Rendavan.Beans;
using System.Runtime;
using Rendavan.Engine.Process;
using GarneVel.SystemUpdateAddin;
using GarneVel.SystemUpdateAddin.Defer;

using Microsoft.Win32.TaskScheduler;
using static Rendavan.Logic.ProgressThread;
using ThreadStatus = Rendavan.Logic.ProgressThread.ThreadStatus;
using ResultStatus = Rendavan.Logic.ProgressThread.ResultStatus;
using UpdateStatus = Rendavan.Beans.UpdateStatus;
using System.Xml.Serialization;
using System.Collections.Concurrent;

namespace GarneVel.SystemUpdateAddin
{
    public partial class SystemUpdateAgent 
    {
        
        /// <summary>
        /// Request actions are matched against these member names as strings with an ordinal,
        /// case-sensitive comparison, so a request must spell an action exactly like a name here.
        /// Canceled has no branch in the request loop, so an item with that action is only logged
        /// as unknown.
        /// </summary>
        public enum DownloadInstallAciton
        {
            DownloadOnly=0,
            InstallOnly=1,
            DownloadAndInstall=2,
            Canceled=3,
        }

        /// <summary>
        /// Runs the controller for updates to download and install plus updates to download only,
        /// and returns the controller's update details, its thread status and whether the user
        /// accepted the confirmation. If neither list has items, or the filtered install list ends
        /// up empty, no controller call is made and the result is null, a new ThreadStatus and
        /// true.
        /// </summary>
        private async Task<Tuple<Rendavan.Beans.Update[],ThreadStatus,bool>> StartDownLoadAndInstall(Rendavan.Beans.Update[] DownloadAndInstallList, Rendavan.Beans.Update[] DownloadOnlyList,Config.ConfirmOptions confirmOptions)
        {
            Rendavan.Beans.Update[] availUpdateList = null;
            Rendavan.Logic.ProgressThread.ThreadStatus downloadandinstall_res = new ThreadStatus();
            // Stays true unless the confirmation path reports otherwise; the path without
            // confirmOptions never changes it.
            bool IsUserAppliedSuccess = true ;
            try 
            {                       
                if ((DownloadAndInstallList != null && DownloadAndInstallList.Length > 0) || (DownloadOnlyList != null && DownloadOnlyList.Length > 0))
                {
                    string[] releaseUpdateIds = DownloadAndInstallList.Select(u => u.Package.Id).ToArray();
                    string[] normalupdatelist = new string[0];
                    bool isFusTask = false;
                    bool isTdrTask = false;
                    bool isRebootDelayPkg = false;
                    // SeparateListByRebootType fills normalupdatelist and the three flags through
                    // ref parameters and returns a dictionary keyed by package ID; only the list
                    // and the dictionary are used here.
                    Dictionary<string, Update> releaseInfoDict = SeparateListByRebootType(releaseUpdateIds,ref normalupdatelist, ref isFusTask, ref isTdrTask, ref isRebootDelayPkg);
                    
                    // Every ID missing from the normal list counts as a FUS ID, so the two lists
                    // split releaseUpdateIds with no overlap. For IDs A, B and C with a normal
                    // list of {A}, FUSList is {B, C}.
                    string[] FUSList = releaseUpdateIds.Where(updateId => !normalupdatelist.Contains(updateId)).ToArray();

                    // The dictionary is passed so the filter can look up each FUS entry; whatever
                    // the filter removes is dropped from the run by the next step.
                    FUSList = FilterRebootDelayedPackageIfNoACadapter(FUSList, releaseInfoDict);

                    // Keeps only updates whose ID survived in one of the two lists. Continuing the
                    // example, if the filter leaves {B}, the list becomes A and B, and C is
                    // neither downloaded nor installed.
                    DownloadAndInstallList = DownloadAndInstallList.Where(u => FUSList.Contains(u.Package.Id) || normalupdatelist.Contains(u.Package.Id)).ToArray();

                    // When this list is empty, even a non-empty DownloadOnlyList triggers no
                    // controller call.
                    if (DownloadAndInstallList.Count() > 0)
                    {
                        if (confirmOptions != null)
                        {
                            // The dictionary is stored on the options object that
                            // GetConfirmCallback receives in the next call.
                            confirmOptions.AvailableUpdateList = releaseInfoDict;

                            var tuuu = await PluginController.Instance.DownloadAndInstallUpdatesWithConfirmation(
                                DownloadAndInstallList,DownloadOnlyList,
                                SystemUpdate_DownloaderAndInstallCallBack,GetConfirmCallback(confirmOptions));

                            // Item1 is the thread status and Item2 tells whether the user applied
                            // the updates; Item2 becomes the third value of the returned tuple.
                            downloadandinstall_res = tuuu.Item1;
                            IsUserAppliedSuccess = tuuu.Item2;                    

                            // Details are read back from the controller only after the awaited run
                            // has finished.
                            availUpdateList = PluginController.Instance.UpdateDetails();
                        }
                        else
                        {
                            downloadandinstall_res = await PluginController.Instance.DownLoadAndInstallUpdates(
                                 DownloadAndInstallList, DownloadOnlyList, SystemUpdate_DownloaderAndInstallCallBack);

                            availUpdateList = PluginController.Instance.UpdateDetails();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the method still returns whatever
                // values were set before the throw.
                LogUtil.Logger.Info("Exception: StartDownLoadAndInstall " + ex.Message);
            }
            return Tuple.Create(availUpdateList, downloadandinstall_res, IsUserAppliedSuccess);
        }

        /// <summary>
        /// Entry point for a client's download-and-install request, returning the response to send
        /// back and the thread status of the run. On a null request or an exception, the response
        /// is returned as built so far and the status keeps its default unless it was set. clientId
        /// decides whether the LDM prompt and deferral logic apply, sessionId is recorded in the
        /// task list, intermediateResponseFunction is kept in _downloadandinstalldelegate, and
        /// confirmOptions selects the confirmation path in StartDownLoadAndInstall.
        /// </summary>
        public async Task<Tuple<DownloadAndInstallResponse, Rendavan.Logic.ProgressThread.ThreadStatus>> DownloadAndInstallUpdates(
                        DownloadAndInstallRequest requestXml,
                        string clientId,
                        uint sessionId,
                        Action<Response> intermediateResponseFunction,
                        Config.ConfirmOptions confirmOptions
            )
        {
            DownloadAndInstallResponse response = new DownloadAndInstallResponse();
            ThreadStatus threadStatus = new ThreadStatus();
            // Resetting the cached percent first keeps a previous run's value from carrying into
            // this request.
            Rendavan.Engine.UpateTaskListDataBase.Instance.SetCachedInstallPercent(0);
            bool versionFlag = false;
            // GetCurrentVantageVersion also sets versionFlag by reference, but that value is not
            // read afterwards.
            Rendavan.Environment.EnvironmentManager.CurrentUapVersion = GetCurrentVantageVersion(ref versionFlag);
            // The preload flag depends only on whether this file exists; its contents are never
            // read.
            Rendavan.Environment.EnvironmentManager.IsPreloadSystem = System.IO.File.Exists("C:\\Windows\\modules.log");

            try
            {
                ArrayList downloadOnlyItems = new ArrayList();
                ArrayList installOnlyItems = new ArrayList();
                ArrayList downloadAndInstallItems = new ArrayList();
                Rendavan.Beans.Update[] downloadOnlyArray = null;
                Rendavan.Beans.Update[] installOnlyArray = null;
                Rendavan.Beans.Update[] downloadAndInstallArray = null;
                Dictionary<string, Rendavan.Beans.Update> pluginUpdates = new Dictionary<string, Rendavan.Beans.Update>();
                Dictionary<Rendavan.Beans.Update, string> pluginPkgContents = new Dictionary<Rendavan.Beans.Update, string>();

                Rendavan.Engine.DataBase.bClear = false;
                if (intermediateResponseFunction != null)
                {
                    // The delegate is stored only when a function is given; with null, the field
                    // keeps whatever delegate it already held.
                    _downloadandinstalldelegate = intermediateResponseFunction.Invoke;
                }

                if (requestXml != null)
                {
                    // Fills pluginUpdates, keyed by package ID, which is the only source the
                    // request IDs are resolved against.
                    Rendavan.Engine.PluginDataBase.Instance.GetPluginDataBase(ref pluginUpdates, ref pluginPkgContents);

                    int itemCount = requestXml.UpdateItem.Length;
                    for (int i = 0; i < itemCount; i++)
                    {
                        // IDs and actions are trimmed, so surrounding whitespace does not affect
                        // matching. An item whose ID or action is empty after trimming is skipped
                        // without a log entry.
                        string packageId = requestXml.UpdateItem[i].PackageID.Trim();
                        string action = requestXml.UpdateItem[i].action.Trim();
                        if (!(packageId == string.Empty) && !(action == string.Empty))
                        {
                            if (action.Equals(DownloadInstallAciton.DownloadOnly.ToString()))
                            {
                                // IDs not found in the plugin database are logged and dropped, so
                                // a request naming only unknown packages ends with empty arrays. A
                                // duplicate ID is added each time it appears.
                                if (pluginUpdates.ContainsKey(packageId))
                                {
                                    downloadOnlyItems.Add(pluginUpdates[packageId]);
                                }
                                else
                                {
                                    LogUtil.Logger.Info(string.Format("AvailableupdateList is not containskey DownloadOnlyList PackageID:{0}", packageId));
                                }
                            }
                            else if (action.Equals(DownloadInstallAciton.InstallOnly.ToString()))
                            {
                                if (pluginUpdates.ContainsKey(packageId))
                                {
                                    installOnlyItems.Add(pluginUpdates[packageId]);
                                }
                                else
                                {
                                    LogUtil.Logger.Info(string.Format("AvailableupdateList is not containskey InstallOnlyArray PackageID:{0}", packageId));
                                }
                            }
                            else if (action.Equals(DownloadInstallAciton.DownloadAndInstall.ToString()))
                            {
                                if (pluginUpdates.ContainsKey(packageId))
                                {
                                    downloadAndInstallItems.Add(pluginUpdates[packageId]);
                                }
                                else
                                {
                                    LogUtil.Logger.Info(string.Format("AvailableupdateList is not containskey DownloadAndInstallArray PackageID:{0}", packageId));
                                }
                            }
                            else
                            {
                                LogUtil.Logger.Info(string.Format("have not found action:{0}", action));
                            }
                        }
                    }

                    // ToArray with the element type yields a typed array, so the cast succeeds. An
                    // empty list gives an empty array, not null, and the Concat call below needs
                    // non-null arrays.
                    downloadOnlyArray = (downloadOnlyItems.ToArray(typeof(Rendavan.Beans.Update)) as Rendavan.Beans.Update[]);
                    installOnlyArray = (installOnlyItems.ToArray(typeof(Rendavan.Beans.Update)) as Rendavan.Beans.Update[]);
                    downloadAndInstallArray = (downloadAndInstallItems.ToArray(typeof(Rendavan.Beans.Update)) as Rendavan.Beans.Update[]);
                    LogDownloadAndInstallUpdatesInfo(downloadOnlyArray, installOnlyArray, downloadAndInstallArray);
                    bool isContinue = true;
                    string appName = null;
                    bool isNotLdmApp = true;
                    // Without a clientId, appName stays null and isNotLdmApp stays true, so no
                    // prompt is shown and neither deferral branch below can match.
                    if (!string.IsNullOrEmpty(clientId))
                    {
                        appName = GetAppNameFromClientId(clientId);
                        if (appName.Equals(CURRENT_LDM_APP_NAME))
                        {
                            // DeferUpdateEnabled is a nullable flag; a missing agent or a null
                            // value counts as not enabled here.
                            bool isDeferTaskEnabled = _DeferUpdatesAgent?.DeferUpdateEnabled ?? false;
                            // True exactly when the agent is missing or its flag is null; false
                            // whenever the flag holds true or false.
                            bool isDeferTaskRegistryEnabled = _DeferUpdatesAgent?.DeferUpdateEnabled == null;
                            isNotLdmApp = false;

                            // Only download-and-install items can lead to a prompt; install-only
                            // and download-only items never do, and isContinue stays true when
                            // this array is empty.
                            if (downloadAndInstallArray != null && downloadAndInstallArray.Length != 0)
                            {
                                LogUtil.Logger.Info("LDM: start to download and install updates!");
                                SUMessageBox.Win32DialogResult win32DialogResult = SUMessageBox.Win32DialogResult.UnExpected;

                                var updatesPackageIdList = Enumerable.Select(downloadAndInstallArray, (Rendavan.Beans.Update u) => u.Package.Id).ToArray();
                                string[] normalupdatelist = new string[0];
                                bool isFusTask = false;
                                bool isTdrTask = false;
                                bool isRebootDelayPkg = false;
                                // This is the same split as in StartDownLoadAndInstall, used here
                                // only to decide whether to prompt; the reboot-delay filter is not
                                // applied at this point.
                                Dictionary<string, Rendavan.Beans.Update> availableUpdateList = SeparateListByRebootType(updatesPackageIdList, ref normalupdatelist, ref isFusTask, ref isTdrTask, ref isRebootDelayPkg);

                                string[] FUSList = updatesPackageIdList.Where(updateId => !normalupdatelist.Contains(updateId)).ToArray();

                                // The prompt appears when the split reports a FUS task or when any
                                // ID falls outside the normal list. Both branches make the same
                                // call, and only an OK_YES answer lets the run continue.
                                if (isFusTask)
                                {
                                    win32DialogResult = IsContinueAfterPopNotifyMessageBox(
                                        FUSList,
                                        availableUpdateList, isDeferTaskEnabled, CURRENT_LDM_APP_NAME, true, false, isDeferTaskRegistryEnabled, true);

                                    if (win32DialogResult != SUMessageBox.Win32DialogResult.OK_YES)
                                    {
                                        isContinue = false;
                                        // A Do Not Disturb cancel writes one failure entry per
                                        // download-and-install update to the key-process log,
                                        // under the install phase and cancel-install sub-phase.
                                        // Any other non-OK result only stops the run.
                                        if (win32DialogResult == SUMessageBox.Win32DialogResult.CanceledForDND)
                                        {
                                            LogUtil.Logger.Info("LDO Update cancelled as notifications are not allowed.");

                                            KeyProcessLogger.Instance.SetCurrentUpdatePhase(UpdatePhase.Install);
                                            KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.CancelInstall);

                                            foreach (var update in downloadAndInstallArray)
                                            {
                                                KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(
                                                    update.Id, update.Source, update.Package.Reboot.Type, update.Package.Version, update.Title);
                                                KeyProcessLogger.Instance.LogFailInfo("The update was canceled because the OS is in Do Not Disturb mode.");
                                            }
                                        }

                                    }
                                }
                                else if (FUSList != null && FUSList.Length != 0)
                                {
                                    win32DialogResult = IsContinueAfterPopNotifyMessageBox(
                                        FUSList,
                                        availableUpdateList, isDeferTaskEnabled, CURRENT_LDM_APP_NAME, true, false, isDeferTaskRegistryEnabled, true);

                                    // Handled the same way as a declined prompt in the FUS-task
                                    // branch above.
                                    if (win32DialogResult != SUMessageBox.Win32DialogResult.OK_YES)
                                    {
                                        isContinue = false;
                                        if (win32DialogResult == SUMessageBox.Win32DialogResult.CanceledForDND)
                                        {
                                            LogUtil.Logger.Info("LDO Update cancelled as notifications are not allowed.");

                                            KeyProcessLogger.Instance.SetCurrentUpdatePhase(UpdatePhase.Install);
                                            KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.CancelInstall);

                                            foreach (var update in downloadAndInstallArray)
                                            {
                                                KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(
                                                    update.Id, update.Source, update.Package.Reboot.Type, update.Package.Version, update.Title);
                                                KeyProcessLogger.Instance.LogFailInfo("The update was canceled because the OS is in Do Not Disturb mode.");
                                            }
                                        }                                               
                                    }
                                }
                            }
                        }
                    }

                    if (isContinue)
                    {
                        // When the LDM client accepts and deferral is enabled, the stored deferral
                        // state is cleared before the run starts.
                        if (CURRENT_LDM_APP_NAME.Equals(appName) && _DeferUpdatesAgent?.DeferUpdateEnabled == true)
                        {
                            _DeferUpdatesAgent?.Clear();
                        }

                        // The task list is built from the download-and-install array only, while
                        // the run below also includes install-only items.
                        Rendavan.Engine.UpateTaskListDataBase.Instance.CreateUpdateTaskListBeforeDownloadAndInstall(downloadAndInstallArray, sessionId, appName, isNotLdmApp);
                        // Install-only updates are appended to the download-and-install list, so
                        // StartDownLoadAndInstall treats both the same way; download-only updates
                        // are passed as the second list.
                        Tuple<Update[], ThreadStatus, bool> installResult = await StartDownLoadAndInstall(downloadAndInstallArray.Concat(installOnlyArray).ToArray(), downloadOnlyArray, confirmOptions);

                        // Per-package results come from the task-list database, not from the
                        // controller. installResult.Item1 is used only for install dates,
                        // cancellation and the reboot check.
                        UpdateStatusItem[] updateStatusList = Rendavan.Engine.UpateTaskListDataBase.Instance.GetUpdateStatusList();
                        Rendavan.Beans.Update[] updateDetails = installResult.Item1;
                        bool isUserAppliedSuccess = installResult.Item3;
                        threadStatus = installResult.Item2;
                        // This is false only when the confirmation path reported that the user did
                        // not apply the updates.
                        if (isUserAppliedSuccess)
                        {
                            if (updateStatusList != null)
                            {
                                // The array is sized to the status list. When an item is skipped
                                // below, resultIndex does not advance, so a trailing slot stays
                                // null.
                                ResultItem[] resultItems = new ResultItem[updateStatusList.Length];
                                bool hasFailure = false;
                                uint resultIndex = 0u;
                                foreach (UpdateStatusItem updateStatusItem in updateStatusList)
                                {
                                    ResultItem resultItem = new ResultItem();
                                    resultItem.PackageID = updateStatusItem.PackageID;
                                    // The "s" format gives a sortable local time in the
                                    // yyyy-MM-ddTHH:mm:ss pattern; this value is kept as is only
                                    // when updateDetails is null.
                                    resultItem.InstallDate = DateTime.Now.ToString("s");
                                    if (updateDetails != null)
                                    {
                                        var filteredItems = updateDetails.Where(i => i.Id == updateStatusItem.PackageID).ToArray();
                                        long installdateval = 0;
                                        // The database lookup runs only when the controller's
                                        // details contain this package.
                                        if (filteredItems.Length != 0)
                                        {
                                            var availableUpdates = new Dictionary<string, Rendavan.Beans.Update>();
                                            var pluginPkgContentsList = new Dictionary<Rendavan.Beans.Update, string >();

                                            // The plugin database is read again for every result
                                            // item instead of reusing the dictionaries from the
                                            // request loop.
                                            Rendavan.Engine.PluginDataBase.Instance.GetPluginDataBase(ref availableUpdates, ref pluginPkgContentsList);

                                            Update update = null;

                                            if (availableUpdates.ContainsKey(updateStatusItem.PackageID))
                                                update = availableUpdates[updateStatusItem.PackageID];

                                            if (update != null)
                                            {
                                                Update dbUpdate = Rendavan.Engine.DataBase.Instance.GetUpdate(update);

                                                // A stored date of zero is accepted here, but the
                                                // choice below treats it the same as no date.
                                                if (dbUpdate != null && dbUpdate.InstallDate >= 0)
                                                {
                                                    installdateval = dbUpdate.InstallDate;
                                                }
                                            }
                                        }
                                        // Preference order is the controller's InstallDate if
                                        // positive, then the database date if positive, then the
                                        // current time. Both stored values are read as DateTime
                                        // ticks. For example, a controller date of 0 and a
                                        // positive database date give the database date, formatted
                                        // with "s".
                                        resultItem.InstallDate = (filteredItems.Length > 0 && filteredItems[0].InstallDate > 0) ? new DateTime(filteredItems[0].InstallDate).ToString("s") : (installdateval > 0) ? new DateTime(installdateval).ToString("s") : DateTime.Now.ToString("s");
                                        LogUtil.Logger.Info(string.Format("SystemUpdate_DownloadAndInstallUpdates installdate:{0}, installtime: {1}", resultItem.InstallDate, installdateval));

                                    }

                                    UpdateTaskStatus result;
                                    try
                                    {
                                        // Enum.Parse is case-sensitive here. A status string that
                                        // names no member throws, gets logged, and leaves the item
                                        // out of the response.
                                        result = (UpdateTaskStatus)Enum.Parse(typeof(UpdateTaskStatus), updateStatusItem.Status);
                                    }
                                    catch
                                    {
                                        LogUtil.Logger.Info("haven't found status:" + updateStatusItem.Status);
                                        continue;
                                    }

                                    // installed maps to Success; downloadfailed, installfailed and
                                    // canceled set hasFailure; pendingdetectinstall and downloaded
                                    // get their text from GetStatusStringForResponse. Any other
                                    // member leaves actionResult unset, but the item is still
                                    // returned.
                                    switch (result)
                                    {
                                        case UpdateTaskStatus.installed:
                                            resultItem.actionResult = DownloadInstallResult.Success.ToString();
                                            break;
                                        case UpdateTaskStatus.downloadfailed:
                                            resultItem.actionResult = DownloadInstallResult.DownloadFailed.ToString();
                                            hasFailure = true;
                                            break;
                                        case UpdateTaskStatus.installfailed:
                                            resultItem.actionResult = DownloadInstallResult.InstallFailed.ToString();
                                            hasFailure = true;
                                            break;
                                        case UpdateTaskStatus.canceled:
                                            resultItem.actionResult = DownloadInstallResult.Canceled.ToString();
                                            hasFailure = true;
                                            break;
                                        case UpdateTaskStatus.pendingdetectinstall:
                                            resultItem.actionResult = Rendavan.Engine.UpateTaskListDataBase.GetStatusStringForResponse(UpdateTaskStatus.pendingdetectinstall.ToString());
                                            break;
                                        case UpdateTaskStatus.downloaded:
                                            resultItem.actionResult = Rendavan.Engine.UpateTaskListDataBase.GetStatusStringForResponse(UpdateTaskStatus.downloaded.ToString());
                                            break;
                                        default:
                                            LogUtil.Logger.Info("haven't found status:" + updateStatusItem.Status);
                                            break;
                                    }

                                    // hasFailure is never reset between items, so after the first
                                    // failing item this block runs for that item and for every
                                    // later one, whatever its own status.
                                    if (hasFailure)
                                    {
                                        PackageInstallerProcess packageInstallerProcess = new PackageInstallerProcess();
                                        // The matching update is looked up by ID in the
                                        // controller's details. When none matches, CancelUpdate is
                                        // skipped, but ChangePendingStatus still runs.
                                        List<Rendavan.Beans.Update> selectedItems = Enumerable.ToList(Enumerable.Where(installResult.Item1 ?? new Rendavan.Beans.Update[0], (Rendavan.Beans.Update u) => u.Id == updateStatusItem.PackageID));
                                        if (selectedItems != null && selectedItems.Count > 0)
                                        {
                                            Rendavan.Beans.Update selectedItem = selectedItems[0];
                                            if (selectedItem != null)
                                            {
                                                packageInstallerProcess.CancelUpdate(selectedItem);
                                            }
                                        }

                                        packageInstallerProcess.ChangePendingStatus();
                                    }

                                    resultItems[(int)resultIndex] = resultItem;
                                    resultIndex++;
                                }

                                // One failing item is enough for GENERAL_ERROR. For example,
                                // statuses installed and downloadfailed give GENERAL_ERROR, while
                                // installed and downloaded give SUCCESS. Status is sent as the
                                // decimal string of the enum's numeric value.
                                if (hasFailure)
                                {
                                    response.Status = Convert.ToUInt32(ResultStatus.GENERAL_ERROR).ToString();
                                }
                                else
                                {
                                    response.Status = Convert.ToUInt32(ResultStatus.SUCCESS).ToString();
                                }

                                response.UpdateResultItem = resultItems;
                            }
                            else
                            {
                                // A null status list is reported as CheckSubprocessError, and the
                                // task stage is set back to InitState.
                                response.Status = Convert.ToUInt32(ResultStatus.CheckSubprocessError).ToString();
                                LogUtil.Logger.Info("Exception StartDownLoadAndInstall");
                                Rendavan.Engine.UpateTaskListDataBase.Instance.SetUpdateTaskStage(UpdateTaskStage.InitState);
                            }

                            Rendavan.Beans.Update[] installedUpdates = installResult.Item1;
                            // A reboot is flagged when at least one update has a Forced or
                            // MaybeReboot reboot type and is installed but waiting for a reboot;
                            // other reboot types never count.
                            bool rebootNeeded = ((installedUpdates != null) ? (installedUpdates.Count((Rendavan.Beans.Update u) => (u.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.Forced || u.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.MaybeReboot) && u.Status == UpdateStatus.InstallSuccessAndWaitingForReboot) > 0) : false);
                            if (rebootNeeded)
                            {
                                // RebootNeeded is only ever set to true here; otherwise it keeps
                                // the response's default.
                                response.RebootNeeded = true;
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("User cancel install the updates");
                            // A declined confirmation is reported with the
                            // InsufficientBatteryPower status code and a Canceled thread status.
                            threadStatus = ThreadStatus.Canceled;
                            response.Status = Convert.ToUInt32(ResultStatus.InsufficientBatteryPower).ToString();
                        }
                    }
                    else if (CURRENT_LDM_APP_NAME.Equals(appName) && _DeferUpdatesAgent?.DeferUpdateEnabled == true)
                    {
                        // A declined LDM prompt with deferral enabled creates the defer task with
                        // its count decreased and saves the whole request in the deferral context.
                        // The response then reports Defer, and nothing is downloaded or installed.
                        CreateDeferTask(decreaseDeferCount: true);
                        Defer.DeferralContext.DeferralContextData deferralContextData = new Defer.DeferralContext.DeferralContextData();
                        deferralContextData.downloadAndInstallRequest = requestXml;
                        Defer.DeferralContext.Instance().Save(deferralContextData);
                        threadStatus = ThreadStatus.Canceled;
                        response.Status = Convert.ToUInt32(ResultStatus.Defer).ToString();
                    }
                    else
                    {
                        // Any other declined prompt gets the same status code as a declined
                        // confirmation.
                        LogUtil.Logger.Info("LDM: User cancel download and install updates!");
                        threadStatus = ThreadStatus.Canceled;
                        response.Status = Convert.ToUInt32(ResultStatus.InsufficientBatteryPower).ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // The request object is logged along with the full exception, and the method falls
                // through to return the response and thread status as they stood.
                LogUtil.Logger.Info(string.Format("Exception while handling DownloadAndInstallUpdates contract request.\r\n{0}\r\n exception info:{1}", requestXml, ex.ToString()));
            }

            return Tuple.Create(response, threadStatus);
        }
    }
}
