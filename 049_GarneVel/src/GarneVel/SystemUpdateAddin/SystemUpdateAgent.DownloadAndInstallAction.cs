/*
 * Chooses which updates to install, asks the user before an install that may reboot, and runs the
 * download-and-install handler, plus the forced-reboot dialog and the status read back afterwards.
 * OrderBeforeSchedulerDownloadAndInstall filters the requested ids against the plugin database and
 * returns them in install order. DownloadAndInstallAction first drops reboot-delayed packages when
 * the machine is not on mains power. It then shows the reboot prompt through
 * IsContinueAfterPopNotifyMessageBox, schedules defer or later tasks from the answer, and only on
 * OK_YES awaits DownloadAndInstallHandler. IsContinueToRebootSystem runs SUMessageBox.exe after a
 * signature check and reads the user's choice from its exit code. These paths share state through
 * singletons (EnvironmentManager, UpateTaskListDataBase, DataBase, KeyProcessLogger), the optional
 * _DeferUpdatesAgent, and the badge status registry value.
 */
using Common.telrevex_util;
using Evritra.CertificateValidation;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using GarneVel.SystemUpdateAddin.Config;
using GarneVel.SystemUpdateAddin.Defer;
using GarneVel.SystemUpdateAddin.ScheduleUpdate;
using GarneVel.SystemUpdateAddin.Utilities;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.ProcessUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Microsoft.Win32;
using Newtonsoft.Json;
using SUMessageBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows.Forms;
using Rendavan.Beans;
using Rendavan.Coreq;
using Rendavan.Engine;
using Rendavan.Environment;
using static Rendavan.Logic.ProgressThread;
using Rendavan.Sdk;
using Rendavan.UpdateHistory;
using Rendavan.Util;
using static Rendavan.Util.MetricEventFactory;
using static GarneVel.SystemUpdateAddin.Utilities.Constants;
using ScheduleUpdateXML = GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;

namespace GarneVel.SystemUpdateAddin
{
    public partial class SystemUpdateAgent
    {
        /// <summary>
        /// Appends item.PackageID to list at most once when the item passes the auto-update rules,
        /// and otherwise leaves list unchanged. Severities and package types are compared by enum
        /// name, so item.PackageSeverity must hold strings such as the SeverityType member names.
        /// In the two-switch branch, the driver switch takes only non-BIOS/non-Firmware items and
        /// the BIOS switch takes only BIOS/Firmware items, so the two adds cannot both fire for one
        /// item.
        /// </summary>
        private static void CheckPackageTypeListForAutoUpdate(string packagetype, string RecommendedAutoUpdates, Dictionary<string, ScheduleUpdateXML.PackageTypeSwitch> packageTypeFilters, ArrayList list, Evritra.Modern.Contracts.SystemOptimization.SystemUpdate.UpdateInformation item)
        {
            bool considerGivenSetting = false;
            // The configured settings are used only when AutoPackageTypeFilterValue is explicitly
            // false, or when it is null and the package type filter is disabled. When the value is
            // true, or null with the filter enabled, the else branch adds every item without
            // checks. This is the negation of the test OrderBeforeSchedulerDownloadAndInstall uses
            // to turn filtering on.
            if ((EnvironmentManager.Instance.AutoPackageTypeFilterValue == null && !EnvironmentManager.Instance.PackageTypeFilterEnabled)
                    || (EnvironmentManager.Instance.AutoPackageTypeFilterValue == false))
            {
                considerGivenSetting = true;
            }

            if (considerGivenSetting)
            {
                const string driverAppKey = "DriversAndOther";
                const string biosFwKey = "BIOSAndFirmware";
                // ContainsKey is checked before each index, so the later lookups of both keys
                // inside this block cannot throw. IsSwitchActive decides whether a switch takes
                // part at all, and IsSwitchOn decides whether its package group is included.
                if (packageTypeFilters.ContainsKey(driverAppKey) && packageTypeFilters[driverAppKey].IsSwitchActive
                    && packageTypeFilters.ContainsKey(biosFwKey) && packageTypeFilters[biosFwKey].IsSwitchActive)
                {
                    // Only Critical and Recommended items can pass in this branch; every other
                    // severity is dropped.
                    if (item.PackageSeverity == (Telrevex.XmlPackageProcessor.SeverityType.Critical).ToString() || item.PackageSeverity == (Telrevex.XmlPackageProcessor.SeverityType.Recommended).ToString())
                    {
                        // On the first scheduler run the switches are ignored and only Critical
                        // items are taken.
                        if (UpateTaskListDataBase.Instance.IsFirstTimeScheduler())
                        {
                            if (item.PackageSeverity == (Telrevex.XmlPackageProcessor.SeverityType.Critical).ToString())
                                list.Add(item.PackageID);
                        }
                        else
                        {
                            // Example: a Recommended Driver item, not the first run, with
                            // DriversAndOther on, is added here. A BIOS item with only
                            // DriversAndOther on is added by neither block.
                            if (packageTypeFilters[driverAppKey].IsSwitchOn)
                            {
                                if (item.PackageType != (Telrevex.XmlPackageProcessor.PackageType.BIOS).ToString() && item.PackageType != (Telrevex.XmlPackageProcessor.PackageType.Firmware).ToString())
                                    list.Add(item.PackageID);
                            }
                            if (packageTypeFilters[biosFwKey].IsSwitchOn)
                            {
                                if (item.PackageType == (Telrevex.XmlPackageProcessor.PackageType.Firmware).ToString() || item.PackageType == (Telrevex.XmlPackageProcessor.PackageType.BIOS).ToString())
                                    list.Add(item.PackageID);
                            }
                        }
                    }
                }
                else
                {
                    // Critical is always taken here. Recommended is taken only when packagetype
                    // equals the CriticalAndRecommended enum name.
                    if ((item.PackageSeverity == (Telrevex.XmlPackageProcessor.SeverityType.Critical).ToString()) ||
                        (item.PackageSeverity == (Telrevex.XmlPackageProcessor.SeverityType.Recommended).ToString() && packagetype == ScheduleUpdateXML.SchedulePackageType.CriticalAndRecommended.ToString()))
                        list.Add(item.PackageID);
                    else if (!UpateTaskListDataBase.Instance.IsFirstTimeScheduler())
                    {
                        // RecommendedAutoUpdates is upper-cased before the compare, so "on" and
                        // "On" both match the ON member name. The setting then admits only
                        // Recommended packages whose type is Driver, and never on the first
                        // scheduler run.
                        if (RecommendedAutoUpdates.ToString().ToUpper() == ScheduleUpdateXML.RecommendedSwitch.ON.ToString())
                        {
                            if (item.PackageType != null)
                            {
                                if (item.PackageType == (Telrevex.XmlPackageProcessor.PackageType.Driver).ToString())
                                {
                                    if (item.PackageSeverity == (Telrevex.XmlPackageProcessor.SeverityType.Recommended).ToString())
                                        list.Add(item.PackageID);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                list.Add(item.PackageID);
            }
        }

        /// <summary>
        /// Filters and orders the packages to be installed, and creates the update task list for them.
        /// </summary>
        public string[] OrderBeforeSchedulerDownloadAndInstall(ArrayList updatelist, Telrevex.Util.Enum.ExecuteType executeType)
        {
            // The ids are collected only after ordering, so an exception before the final loop
            // returns an empty array instead of propagating.
            ArrayList retPackageIDList = new ArrayList();

            try
            {
                LogUtil.Logger.Info("OrderBeforeSchedulerDownloadAndInstall begin");

                Dictionary<string, Update> AvailableupdateList = new Dictionary<string, Update>();
                Dictionary<Update, string> PackageIDUpdateInstanceIdMap = new Dictionary<Update, string>();

                // AvailableupdateList is filled keyed by package id, and it is the only source of
                // Update objects below.
                PluginDataBase.Instance.GetPluginDataBase(ref AvailableupdateList, ref PackageIDUpdateInstanceIdMap);
                ArrayList scheduledUpdate = new ArrayList();

                var ignoredUpdates = GetIgnoredUpdates();
                // Ids that are not keys of AvailableupdateList are skipped silently and never
                // reach the task list.
                foreach (string packageID in updatelist)
                {
                    if (AvailableupdateList.ContainsKey(packageID))
                    {
                        // Download_And_ScheduleInstall takes every known id with no severity,
                        // policy or ignore-list check.
                        if (executeType == Telrevex.Util.Enum.ExecuteType.Download_And_ScheduleInstall)
                        {
                            scheduledUpdate.Add(AvailableupdateList[packageID]);
                        }
                        else
                        {
                            bool shouldFilterByPackageType = false;
                            bool autoPackageTypeFilterValue = false;
                            // For Download_And_Install, filtering is on when the auto filter value
                            // is explicitly true, or when it is null and the filter is enabled.
                            // The flag passed to the SDK is true only in the explicit-true case.
                            // Other execute types follow PackageTypeFilterEnabled and always pass
                            // false.
                            if (executeType == Telrevex.Util.Enum.ExecuteType.Download_And_Install)
                            {
                                if (((EnvironmentManager.Instance.AutoPackageTypeFilterValue == null && EnvironmentManager.Instance.PackageTypeFilterEnabled)
                                    || EnvironmentManager.Instance.AutoPackageTypeFilterValue == true))
                                {
                                    shouldFilterByPackageType = true;
                                    autoPackageTypeFilterValue = EnvironmentManager.Instance.AutoPackageTypeFilterValue == true;
                                }

                            }
                            else
                            {
                                shouldFilterByPackageType = EnvironmentManager.Instance.PackageTypeFilterEnabled;
                            }
                            // A package that fails the policy, or that is not filtered at all, is
                            // not excluded by that. It falls through to the severity and
                            // ignore-list checks below.
                            if (shouldFilterByPackageType &&
                                SuSdk.Instance.CheckIfPackageTypeAndSeverityMeetConfiguredPackageTypePolicy(AvailableupdateList[packageID].Package.PackageType.Type, AvailableupdateList[packageID].Package.Severity, autoPackageTypeFilterValue))
                            {
                                scheduledUpdate.Add(AvailableupdateList[packageID]);
                            }
                            else
                            {
                                // Critical packages bypass the ignore list.
                                if (AvailableupdateList[packageID].Package.Severity.Type == Telrevex.XmlPackageProcessor.SeverityType.Critical)
                                {
                                    scheduledUpdate.Add(AvailableupdateList[packageID]);
                                }
                                else
                                {
                                    // Ignored updates are matched by package Name, not by id, so
                                    // an ignored name suppresses every id that carries it.
                                    if (!ignoredUpdates.IgnoredUpdates.Any(x => x.PackageName == AvailableupdateList[packageID].Package.Name))
                                    {
                                        scheduledUpdate.Add(AvailableupdateList[packageID]);
                                    }
                                }
                            }
                        }
                    }
                }
                // The filtered updates are collected in updatelist order before
                // OrderOfInstallProcessor reorders them.
                var list2order = scheduledUpdate.ToArray(typeof(Update)) as Update[];

                // The returned ids follow the order this processor produces, not the caller's
                // order.
                var updtSorted = new OrderOfInstallProcessor().ProcessUpdates(list2order);
                
                // The task list is built from the sorted sequence first. The refresh after it is
                // given both the unsorted and the sorted arrays.
                UpateTaskListDataBase.Instance.CreateUpdateTaskListBeforeDownloadAndInstall(updtSorted, 0, null, true);
                RefreshUpdateTaskListAfterOrder(list2order, updtSorted);
                foreach (Update update in updtSorted)
                {
                    retPackageIDList.Add(update.Package.Id);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("OrderBeforeSchedulerDownloadAndInstall exception: " + ex.ToString());
            }
            return retPackageIDList.ToArray(typeof(string)) as string[];
        }

        /// <summary>
        /// Drives one user-confirmed install. The list is optionally filtered for power, a reboot
        /// prompt is shown, its answer is mapped to continue or stop plus a defer/later task, every
        /// callback is told the outcome, and the handler runs only on continue. Every exception is
        /// caught and logged, so callers always see the task complete.
        /// </summary>
        public async Task DownloadAndInstallAction(string[] updatelist, bool supportDefer = false, bool forDockFirmware = false,
            Action<SystemUpdateOptions>[] systemUpdateOptions = null, bool supportLater = false, TriggerType triggerType = TriggerType.Unknown, bool autoClose = true, bool downloadBeforeConfirm = false)
        {
            try
            {
                var updateList = updatelist;
                // A null list returns before any prompt. An empty array still goes on to the
                // prompt.
                if (updateList == null)
                {
                    return;
                }

                LogUtil.Logger.Info("DownloadAndInstallAction IsDesktopLocked: " + SessionUtil.IsDesktopLocked().ToString());
                LogUtil.Logger.Info("DownloadAndInstallAction DesktopLocked Active User:  " +
                    IdentityUtil.GetCurrentUserName());

                // The same PluginRebootDelayedUpdateList serves as the lookup for filtering and as
                // the update source for the prompt text.
                bool isVantageSupportRebootDelayed = IsVantageSupportRebootDelayed();
                if (isVantageSupportRebootDelayed)
                {
                    // If no AC adapter is present, the ids that come back no longer include
                    // reboot-delayed packages or their child updates.
                    updateList = FilterRebootDelayedPackageIfNoACadapter(updateList, UpateTaskListDataBase.Instance.PluginRebootDelayedUpdateList);
                }

                bool continueToExecuteCMD;
                // DND detection is requested only for AutoUpdate triggers.
                var dialogresult = IsContinueAfterPopNotifyMessageBox(updateList, UpateTaskListDataBase.Instance.PluginRebootDelayedUpdateList, supportDefer, null,
                    triggerType == TriggerType.AutoUpdate,
                    supportLater);

                // The metric is sent before any task is created, and only when supportLater is
                // set.
                SendMetricClickRebootNotification(dialogresult, supportLater);

                switch (dialogresult)
                {
                    // Both refusal results stop without creating any task.
                    case Win32DialogResult.No_DelayDefering:
                    case Win32DialogResult.No_Update_UACRejectorCallBrick:
                        continueToExecuteCMD = false;
                        break;
                    case Win32DialogResult.OK_YES:
                        // Accepting also creates a defer reminder. The defer counter is
                        // decremented unless the trigger is AgentLetRebootDialog.
                        CreateDeferTask(triggerType != TriggerType.AgentLetRebootDialog);
                        continueToExecuteCMD = true;
                        break;
                    case Win32DialogResult.ReSchedule:
                        // ReSchedule always decrements the counter and does not install.
                        CreateDeferTask();
                        continueToExecuteCMD = false;
                        break;
                    case Win32DialogResult.Later:
                        // Later schedules a separate 120-minute task and leaves the defer counter
                        // untouched.
                        CreateLaterTask();
                        continueToExecuteCMD = false;
                        break;
                    default:
                        continueToExecuteCMD = false;
                        break;
                }

                // Each callback gets its own SystemUpdateOptions carrying the decision. They run
                // before the handler starts, so callers learn the outcome even when the install
                // then takes a long time.
                if (systemUpdateOptions != null)
                {
                    foreach (var action in systemUpdateOptions)
                        action(new SystemUpdateOptions { ContinueToRun = continueToExecuteCMD });
                }

                LogUtil.Logger.Info("After Prompt Reboot dispatches: " + dialogresult.ToString());

                if (continueToExecuteCMD)
                {
                    // Writes "activity" to the badge registry value before installing. It is
                    // skipped for resume triggers and for AgentLetRebootDialog. A registry failure
                    // is logged and does not stop the install.
                    void SetBadgeStatus()
                    {
                        if (triggerType == TriggerType.SchedulerContinueAgentWithEvritraResolveInProgress ||
                            triggerType == TriggerType.AgentContinueUpdate)
                        {
                            LogUtil.Logger.Warn("Skip set badge status since the request triggered by resume.");
                            return;
                        }

                        if (triggerType == TriggerType.AgentLetRebootDialog)
                        {
                            LogUtil.Logger.Warn("Skip set badge status since LRD was requested.");
                            return;
                        }

                        try
                        {
                            var registry = new RegistryHelper();
                            registry.WriteValue(BadgeStatusRegistryPath, BadgeStatusRegistryKey, "activity");
                            LogUtil.Logger.Info("Badge set.");
                        }
                        catch (Exception ex)
                        {
                            LogUtil.Logger.Error($"Set badge status exception > exType: {ex.GetType().FullName}, exMsg: {ex.Message}");
                        }
                    }

                    SetBadgeStatus();

                    // DownloadBeforeConfirm is passed through from the caller. DownloadAndInstall
                    // is always true on this path.
                    var handler = new DownloadAndInstallHandler(_ADPolicyAgentWrapper.CompanyName)
                    {
                        DownloadAndInstall = true,
                        DownloadBeforeConfirm = downloadBeforeConfirm,
                    };

                    // Exceptions from the handler reach the outer catch and are logged at Info
                    // level.
                    await handler.Handle(updateList);
                }
                else
                {
                    // The stop signal is sent only for the UAC-reject result when autoClose is
                    // false. Its result is discarded.
                    if (dialogresult == Win32DialogResult.No_Update_UACRejectorCallBrick && autoClose == false)
                    {
                        LogUtil.Logger.Info("Version 1 update was cancelled and has been auto-closed. Sending STOP signal..");
                        _ = MemoryMappedFileManager.SignalMemoryMappedFile(MemoryMappedFile.MMFILE_TERM1UPDATE);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info($"DownloadAndInstallAction exception > exType: {ex.GetType().FullName}, exMsg: {ex.Message}");
            }
        }

        /// <summary>
        /// Sends nothing unless supportLater is set, and nothing for CanceledForDND, UnExpected or
        /// any result not listed. Every metric reports ClickedLaterCount as read before it is
        /// changed. Yes, No and Close then reset the count, while Later increments it.
        /// </summary>
        private void SendMetricClickRebootNotification(Win32DialogResult dialogResult, bool supportLater)
        {
            if (!supportLater)
                return;

            switch (dialogResult)
            {
                case Win32DialogResult.CanceledForDND:
                case Win32DialogResult.UnExpected:
                    break;
                case Win32DialogResult.OK_YES:
                    NewMetricCollection.ClickRebootNotification(Rendavan.Util.MetricEventFactory.Constants.RebootNotificationAction.YES, LaterContext.Instance().ClickedLaterCount);
                    LaterContext.Instance().ResetClickedLaterCount();
                    break;
                case Win32DialogResult.NO_Cancel:
                    NewMetricCollection.ClickRebootNotification(Rendavan.Util.MetricEventFactory.Constants.RebootNotificationAction.NO, LaterContext.Instance().ClickedLaterCount);
                    LaterContext.Instance().ResetClickedLaterCount();
                    break;
                case Win32DialogResult.Close:
                    NewMetricCollection.ClickRebootNotification(Rendavan.Util.MetricEventFactory.Constants.RebootNotificationAction.CLOSE, LaterContext.Instance().ClickedLaterCount);
                    LaterContext.Instance().ResetClickedLaterCount();
                    break;
                case Win32DialogResult.Later:
                    NewMetricCollection.ClickRebootNotification(Rendavan.Util.MetricEventFactory.Constants.RebootNotificationAction.LATER, LaterContext.Instance().ClickedLaterCount);
                    LaterContext.Instance().IncClickedLaterCount();
                    break;
            }
        }

        private void CreateDeferTask(bool decreaseDeferCount = true)
        {
            // DeferTime is in minutes and defaults to 60. Without a defer agent, the
            // null-conditional calls below do nothing, so no task is created.
            var time = _DeferUpdatesAgent?.DeferTime ?? 60;
            var nextRemind = DateTime.Now.AddMinutes(time);
            // The "s" format gives a local sortable time, yyyy-MM-ddTHH:mm:ss, with no offset.
            _DeferUpdatesAgent?.CreateTaskScheduler(nextRemind.ToString("s"));
            // False only on the AgentLetRebootDialog path of DownloadAndInstallAction, which keeps
            // that path from using up a defer.
            if (decreaseDeferCount)
                _DeferUpdatesAgent?.DecrementDeferCounter();
        }

        /// <summary>
        /// Hands CREATEDEFER and a time 120 minutes ahead, in the same "s" format, to
        /// ConfigScheduleTaskSubscription. No defer counter is read or changed.
        /// </summary>
        private void CreateLaterTask()
        {
            LogUtil.Logger.Info("Create defer task for selecting later");
            var scheduleTaskSubscription = new ConfigScheduleTaskSubscription();
            string[] laterDeferArgs = new string[]
            {
                "CREATEDEFER",
                DateTime.Now.AddMinutes(120).ToString("s")
            };
            scheduleTaskSubscription.Run(laterDeferArgs);
        }

        /// <summary>
        /// Returns the ids to install, in their original order, with every reboot-delayed package
        /// and its child updates removed when the machine is not on mains power. When nothing is
        /// removed, the same ids come back as a new array.
        /// </summary>
        private string[] FilterRebootDelayedPackageIfNoACadapter(string[] forcedupdatelist, Dictionary<string, Update> availableupdateList)
        {
            //STEP 1:Update Key Process
            KeyProcessLogger.Instance.SetCurrentUpdatePhase(UpdatePhase.Reboot);
            // The key process phase is set before the power check, so it is set even when nothing
            // is filtered.
            KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.InstallPackages);
            List<string> needToInstallPackageList = forcedupdatelist.ToList<string>();
            // Any status other than Online removes reboot-delayed packages, including Unknown as
            // well as Offline. An empty list asks for no power status (Mono's WinForms has none).
            if (forcedupdatelist.Length > 0 && SystemInformation.PowerStatus.PowerLineStatus != PowerLineStatus.Online)
            {
                List<string> ignoreUpdateList = new List<string>();
                List<string> finalList = new List<string>();
                foreach (var forcedupdate in forcedupdatelist)
                {
                    // Each id must be a key of availableupdateList for this lookup to succeed.
                    var updt = availableupdateList[forcedupdate];
                    if (updt != null && updt.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.RebootDelayed)
                    {
                        // The recursive call adds this update's id and those of all its child
                        // updates to ignoreUpdateList.
                        ProcessACNotPluggedIgnoreUpdate(updt, ignoreUpdateList, forcedupdatelist, availableupdateList);
                    }
                }

                // Example: for ["A","B"], where A is reboot-delayed with child C, ignoreUpdateList
                // becomes ["A","C"] and the result is ["B"].
                foreach (var item in forcedupdatelist)
                {
                    if (!ignoreUpdateList.Contains(item))
                        finalList.Add(item);
                }
                needToInstallPackageList = finalList;
            }

            return needToInstallPackageList.ToArray();
        }

        /// <summary>
        /// Adds updt.Id to ignoreList and recurses into the detector's child updates. Each update
        /// is then marked CanceledNoACAdapter in its status, install date, update history, database
        /// and task list, and its failure is logged. Children are processed, and so recorded,
        /// before their parent.
        /// </summary>
        private void ProcessACNotPluggedIgnoreUpdate(Update updt, List<string> ignoreList, string[] forcedupdatelist, Dictionary<string, Update> availableupdateList)
        {
            LogUtil.Logger.Info("Ignore to install reboot delayed package due to AC adapter not plugged in:" + updt.Id);
            //Step 2: Change Database
            ignoreList.Add(updt.Id);
            // The detector is loaded first because ChildUpdates is read from it.
            updt.LoadUpdateDetector(false);
            try
            {
                if (updt.Detector != null && updt.Detector.ChildUpdates != null)
                {
                    foreach (Update subUpdate in updt.Detector.ChildUpdates)
                    {
                        ProcessACNotPluggedIgnoreUpdate(subUpdate, ignoreList, forcedupdatelist, availableupdateList);
                    }
                }
            }
            catch
            {
                LogUtil.Logger.Info("got exception when load child updates of package " + updt.Id);
            }
            updt.Status = Rendavan.Beans.UpdateStatus.CanceledNoACAdapter;
            // InstallDate holds DateTime ticks, and the same ticks go to the database through
            // ChangeInstallDate.
            updt.InstallDate = System.DateTime.Now.Ticks;

            new UpdateHistoryManager().SaveUpdateHistory(updt, "Canceled", "");
            DataBase.Instance.ChangeInstallDate(updt, false);
            DataBase.Instance.ChangeStatus(updt, Rendavan.Beans.UpdateStatus.CanceledNoACAdapter);

            UpateTaskListDataBase.Instance.ChangeUpdateTaskStatus(updt.Id, UpdateTaskStatus.CanceledNoACAdapter, true);
            KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(updt.Id, updt.Source, updt.Package.Reboot.Type, updt.Package.Version, updt.Title);
            KeyProcessLogger.Instance.LogFailInfo("The update package installation was aborted due to unplugged power");
            // History is exported to WMI only when IsVantageLEInstalled returns exactly true.
            if (Telrevex.Util.EnvironmentUtilities.IsVantageLEInstalled() == true)
            {
                new UpdateHistoryManager().ExportUpdateHistoryToWmi();
            }

        }

        private bool IsVantageSupportRebootDelayed()
        {
            bool isSupportRebootDelayed = false;
            string vantageVersion = string.Empty;

            try
            {
                bool isLECustom = false;
                vantageVersion = GetCurrentVantageVersion(ref isLECustom);
                if (!string.IsNullOrEmpty(vantageVersion))
                {
                    var sVersion = Version.Parse(vantageVersion.Replace(",", "."));
                    if (isLECustom)
                    {
                        isSupportRebootDelayed = true;
                    }
                    else if (sVersion.CompareTo(Version.Parse("4.15.0.0")) > 0)
                    {
                        isSupportRebootDelayed = true;
                    }
                }
                else
                {
                    if (Telrevex.Util.EnvironmentUtilities.IsBaiyingInstalled())
                    {
                        isSupportRebootDelayed = true;
                    }
                }
            }
            catch (Exception)
            { }

            LogUtil.Logger.Info("Vantage " + (isSupportRebootDelayed ? "support" : "not support") + " reboot delayed packages");
            return isSupportRebootDelayed;
        }

        //Will launch Vantage if exist only.Does not care
        //1.update process restarted
        //2.Not at foreGround
        //only try to invoke in Vantage and the Vantage will active itself
        private uint LaunchVantageWithParameter(string param)
        {
            LogUtil.Logger.Info("Called LaunchVantageWithParameter, parameter:" + param);
            uint processId = 0;

            // Impersonation starts before the launch and stops after the catch, so it is stopped
            // whether or not the launch throws. Either step is skipped when its delegate is null.
            if (DllImportWrapper.StartImpersonateLoggedOnUserFunc != null)
            {
                DllImportWrapper.StartImpersonateLoggedOnUserFunc();
            }

            try
            {
                var familyName = UpateTaskListDataBase.Instance.CurrentAppName;
                switch (familyName)
                {
                    // The release family is tried first and the beta family only when the release
                    // one is not installed.
                    case CURRENT_UAP_NAME:
                        {
                            if (new Telrevex.DataTypes.PackageLocator().IsUWPInstalled(UAP_FAMILYNAME))
                            {
                                LaunchVantage(UAP_FAMILYNAME, param);
                            }
                            else if (new Telrevex.DataTypes.PackageLocator().IsUWPInstalled(UAP_FAMILYNAME_BETA))
                            {
                                LaunchVantage(UAP_FAMILYNAME_BETA, param);
                            }
                            break;
                        }
                    case CURRENT_LE_UAP_NAME:
                        {
                            LogUtil.Logger.Info("E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8 is installed, trying to launch with protocol evritra-vantage3:system-updates?action=showstatus");
                            if (new Telrevex.DataTypes.PackageLocator().IsUWPInstalled(UAP_VANTAGE_LE_FAMILYNAME))
                            {
                                // This case passes a fixed protocol argument instead of param.
                                LaunchVantage(UAP_VANTAGE_LE_FAMILYNAME, "evritra-vantage3:system-updates?action=showstatus");
                            }
                            break;
                        }
                    case CURRENT_BAIYING_APP_NAME:
                        {
                            LogUtil.Logger.Info("Baiying is installed, trying to launch with protocol evritra-baiying:system-updates");
                            var windir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows);
                            var exe = Path.Combine(windir, "explorer.exe");

                            // explorer.exe is launched with the protocol argument only when
                            // ValidateExecutable accepts it; otherwise only a warning is logged.
                            // param is not used in this case.
                            if (Rendavan.Util.ProcessLauncher.ValidateExecutable(exe))
                            {
                                InteropsHelper.CreateProcess(exe, windir, "evritra-baiying:system-updates");
                            }
                            else
                            {
                                LogUtil.Logger.Warn("Validate Signature failed for: " + exe);
                            }
                            break;
                        }
                    // Any other current app name launches nothing.
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception while trying to launch Vantage Application " + ex.Message);
            }

            if (DllImportWrapper.StopImpersonateLoggedOnUserFunc != null)
            {
                DllImportWrapper.StopImpersonateLoggedOnUserFunc();
            }
            return processId;
        }

        /// <summary>
        /// Checks the install again and activates the app user model id familyName + "!App" with
        /// param, suppressing error UI and splash screen. The process id it gets back is not used.
        /// </summary>
        private void LaunchVantage(string familyName, string param)
        {
            uint processId = 0;
            if (new Telrevex.DataTypes.PackageLocator().IsUWPInstalled(familyName))
            {
                LogUtil.Logger.Info(familyName + " is installed, trying to launch with appUserModelId: " + familyName + "!App " + param);
                ApplicationActivationHelper.ActivateApplication(familyName + "!App", param, ActivateOptions.NoErrorUI | ActivateOptions.NoSplashScreen, out processId);
            }
        }

        //return value is do continue to reboot
        public bool IsContinueToRebootSystem(int timeOut, string startTime, TriggerType triggerType, string appName = null)
        {
            // Returns true only when the user chooses to reboot. When SUMessageBox.exe passes the
            // signature check, the choice comes from its exit code; otherwise it comes from a
            // plain Yes/No message box. The result is recorded as a metric before returning.
            bool continueToReboot = false;
            string popupMessage = NotificationManager.GetForceRebootMessage(timeOut);
            string forceRebootCountingMessage = NotificationManager.GetForceRebootCountingMessage();
            string popupTitle = appName != null ? appName : UpateTaskListDataBase.Instance.CurrentAppName;
            // The app name is compared case-insensitively and replaced with the
            // CURRENT_BAIYING_APP_NAME constant.
            if (popupTitle.ToLower().Equals("Baiying".ToLower()))
            {
                popupTitle = CURRENT_BAIYING_APP_NAME;
            }

            string vantageVersion = string.Empty;
            try
            {
                if (appName == null)
                {
                    bool isLECustom = false;
                    vantageVersion = GetCurrentVantageVersion(ref isLECustom);
                    if (!string.IsNullOrEmpty(vantageVersion))
                    {
                        var sVersion = Version.Parse(vantageVersion.Replace(",", "."));
                        if (isLECustom == false)
                        {
                            if (sVersion.CompareTo(Version.Parse("4.8.92.0")) < 0)
                            {
                                popupTitle = OLD_UAP_NAME;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }

            var rightToLeft = false;
            var localeName = NotificationManager.GetCurrentLocale();
            if (!string.IsNullOrEmpty(localeName))
            {
                // Only the exact locale names "ar" and "he" switch the dialog to right-to-left;
                // longer tags such as "ar-SA" do not.
                if (localeName.Equals("ar") || localeName.Equals("he"))
                {
                    rightToLeft = true;
                }
            }
            // The helper is expected next to the executing assembly. Its signature is checked
            // before it is run under the user's session.
            string CurrentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SUMessageBox.exe";
            if (ValidateEvritraSignature(CurrentPath))
            {
                using (Evritra.VantageService.Utilities.ProcessUtil.ProcessLauncher launcher = new Evritra.VantageService.Utilities.ProcessUtil.ProcessLauncher())
                {
                    SUMessageBoxRequest rbRequest = new SUMessageBoxRequest
                    {
                        Title = popupTitle,
                        Message = popupMessage,
                        PrimaryButton = NotificationManager.GetStringFromNLSRepository("REBOOT_NOW_TEXT"),
                        IsCloseBtnVisible = false,
                        RightToLeft = rightToLeft,
                        CompanyName = _ADPolicyAgentWrapper.CompanyName,
                        CompanyLogoName = NotificationManager.GetCustomizedLogoName(new Common.IOWrappers.DirectoryWrapper()),
                        AccCloseName = NotificationManager.GetStringFromNLSRepository("acc_close"),
                        AccCompanyLogoName = NotificationManager.GetStringFromNLSRepository("acc_company_logo"),
                        RestartTimerStartTime = startTime,
                        CountDownText = forceRebootCountingMessage,
                    };

                    if (triggerType == TriggerType.AutoUpdate && rbRequest.Title == CURRENT_LE_UAP_NAME)
                    {
                        // Building this request also writes "activity" to the badge registry
                        // value, before the dialog starts.
                        rbRequest.AppServiceRequest = GetBadgeRequest();
                    }

                    string jsonString = CovertJsonToAgrumentString(JsonConvert.SerializeObject(rbRequest.ToJson()));
                    // The call blocks until the dialog process exits, so the user's answer must
                    // exist before this method returns.
                    Process process = launcher.LaunchUserProcess(CurrentPath, jsonString, null, true);
                    var handle = process.Handle;
                    process.WaitForExit();
                    int exitCode = process.ExitCode;
                    process.Dispose();
                    // The UnExpected exit code is the one that means reboot. Every other code is
                    // logged and gives false.
                    if (!exitCode.Equals((int)Win32DialogResult.UnExpected))
                    {
                        LogUtil.Logger.Info("Reboot Dialog Exit abnormal with ExitCode: " + exitCode.ToString());
                        continueToReboot = false;
                    }
                    else if (exitCode == (int)Win32DialogResult.UnExpected)
                    {
                        // Before rebooting, a second helper run sends ClearBadges and waits for
                        // it, except for DockAttachEvent and RunonceTask triggers.
                        switch (triggerType)
                        {
                            case TriggerType.DockAttachEvent:
                            case TriggerType.RunonceTask:
                                break;
                            default:
                                {
                                    jsonString = CovertJsonToAgrumentString(JsonConvert.SerializeObject(GetClearBadgeRequest().ToJson()));
                                    process = launcher.LaunchUserProcess(CurrentPath, jsonString, null, true);
                                    handle = process.Handle;
                                    process.WaitForExit();
                                    LogUtil.Logger.Info(string.Format("ClearBadges request sent by {0}, exit code:{1}", triggerType, process.ExitCode));
                                    process.Dispose();
                                    break;
                                }
                        }

                        continueToReboot = true;
                    }
                    // A refused auto update whose dialog asks to be shown again also asks for a notification.
                    if (!exitCode.Equals((int)Win32DialogResult.UnExpected))
                    {
                        // Only AutoUpdate dialogs titled CURRENT_UAP_NAME send the notification,
                        // and only for the four exit codes listed.
                        if (triggerType == TriggerType.AutoUpdate && rbRequest.Title == CURRENT_UAP_NAME)
                        {
                            switch (exitCode)
                            {
                                case (int)Win32DialogResult.StartServiceAppFailNeedShowAgain:
                                case (int)Win32DialogResult.VantageNotRunAndStartFailAndNeedShowAgain:
                                case (int)Win32DialogResult.OS_DN_SupportedPopup_NoShowConfirm:
                                case (int)Win32DialogResult.NeedShowAgainForAddNtfAndLostConnectWithVantageMMF:
                                    if (SendAddNotificationRequest())
                                    {
                                        LogUtil.Logger.Info(string.Format("AddNotificationRequest sent by {0}, exit code: {1}", triggerType, exitCode));
                                    };
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            else
            {
                LogUtil.Logger.Warn("Certificate validation failed - " + CurrentPath);
                // The fallback message box is shown on the default desktop under impersonation.
                // Only Yes can return true, since OK is never offered by YesNo buttons.
                using (Evritra.VantageService.Utilities.Impersonate.ImpersonateHelper implHelper = new Evritra.VantageService.Utilities.Impersonate.ImpersonateHelper())
                {
                    DialogResult result;
                    result = MessageBox.Show(popupMessage, popupTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    if (DialogResult.OK == result || DialogResult.Yes == result)
                    {
                        continueToReboot = true;
                    }
                }
            }

            MetricCollectionSub.ClickRebootDialog(continueToReboot);
            return continueToReboot;
        }

        /// <summary>
        /// Builds the SetBadgeGlyph request for the app service and writes "activity" to the badge
        /// registry value as a side effect.
        /// </summary>
        private ValueSet GetBadgeRequest()
        {
            ValueSet valueSet = new ValueSet();

            valueSet.Add("Command", "SetBadgeGlyph");
            valueSet.Add("SecondKey", "Glyph");
            valueSet.Add("SecondValue", "activity");

            var registry = new RegistryHelper();
            registry.WriteValue(BadgeStatusRegistryPath, BadgeStatusRegistryKey, "activity");

            LogUtil.Logger.Info("Ready to send SetBadgeGlyph request.");
            return valueSet;
        }

        /// <summary>
        /// Writes "none" to the badge registry value and returns a request whose only field set is
        /// the ClearBadges app service command.
        /// </summary>
        private static SUMessageBoxRequest GetClearBadgeRequest()
        {
            new RegistryHelper().WriteValue(BadgeStatusRegistryPath, BadgeStatusRegistryKey, "none");

            return new SUMessageBoxRequest
            {
                AppServiceRequest = new ValueSet
                        {
                            { "Command", "ClearBadges" }
                        }
            };
        }

        /// <summary>
        /// Example: text holding backslash, backslash, n becomes backslash, n, so the JSON the
        /// dialog parses carries a newline escape instead of a literal backslash followed by n.
        /// Only \n and \r sequences are changed.
        /// </summary>
        private static string CovertJsonToAgrumentString(string json)
        {
            return json.Replace(@"\\n", @"\n").Replace(@"\\r", @"\r");
        }

        public async Task<ThreadStatus> DownloadAndInstallUpdatesByList(string[] updatelist, ConfirmOptions confirmOptions = null)
        {
            // Runs the handler with its default flags and no prompt, returning the final thread
            // status.
            var handler = new DownloadAndInstallHandler(_ADPolicyAgentWrapper.CompanyName);
            return await handler.Handle(updatelist, confirmOptions: confirmOptions);
        }

        public async Task<Tuple<DownloadAndInstallResponse, ThreadStatus>> DownloadAndInstallUpdatesAndHandleResult(
            DownloadAndInstallRequest requestXml, uint sessionId, string clientId, Action<Response> intermediateResponseFunction,
            bool isForContract = false, ConfirmOptions confirmOptions = null)
        {
            DownloadAndInstallHandler handler = new DownloadAndInstallHandler(sessionId, clientId, _ADPolicyAgentWrapper.CompanyName)
            {
                IsForContract = isForContract
            };
            // The callback is attached before Handle runs, so intermediate responses raised during
            // the install reach the caller.
            handler.OnIntermediateResponse += intermediateResponseFunction;
            var threadStatus = await handler.Handle(requestXml.UpdateList, requestXml.SubsetType, confirmOptions);
            var response = handler.CreateResponseFromStatus();
            // The returned status reads every instance in the WMI class, not only the requested
            // packages. Size and install date are taken from WMI as strings. Without WMI the
            // response goes back without it.
            try
            {
            // The casts throw when a property is missing or null. That exception is caught below,
            // and the response then goes back without CurrentSystemStatus.
            using (ManagementClass mc = new ManagementClass(@"root\Evritra:Evritra_SystemUpdate"))
            using (ManagementObjectCollection moc = mc.GetInstances())
            response.CurrentSystemStatus = moc.OfType<ManagementObject>()
                 .Select(val => new Evritra.Modern.Contracts.SystemOptimization.SystemUpdate.UpdateInformation(
                     new UpdateDefinedInWMI(
                         (string)val["PackageId"],
                         (string)val["Version"],
                         (string)val["Title"],
                         (string)val["PackageType_Type"],
                         (string)val["PackageType_Scope"],
                         (string)val["PackageType_Category"],
                         (string)val["Source"],
                         (string)val["Rebootable_Type"],
                         (string)val["Severity_Type"],
                         null,
                         (bool)val["ActionTaggingEnabled"],
                         (string)val["Status"],
                         new Dictionary<string, string>(),
                         0),
                     (string)val["DownloadSize"],
                     (string)val["InstalledDate"])).ToArray();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Reading the update status from WMI failed: " + e.Message);
            }
            return new Tuple<DownloadAndInstallResponse, ThreadStatus>(response, threadStatus);
        }

        /// <summary>
        /// return true means continue to execute the following steps. false means cancel and stop.
        /// DialogResult.Cancel/No=cancel.
        /// DialogResult.Ignore/Yes/OK=continue
        /// </summary>
        public Win32DialogResult IsContinueAfterPopNotifyMessageBox(string[] updatelist, Dictionary<string, Update> AvailableupdateList,
            bool supportDefer = false, string appName = null, bool detectDND = false, bool supportLater = false, bool autoClose = true, bool onlyShowRebootPackage = true)
        {
            // Passes the defer counter, time and limit to the message builder; they are all null
            // when there is no defer agent. The message builder also decides whether the popup
            // shows a force-reboot form.
            uint? deferCounter = _DeferUpdatesAgent?.GetDeferCounter();
            var messages = NotificationManager.GetUpdateMessage(updatelist, AvailableupdateList,
                supportDefer, supportLater, _DeferUpdatesAgent?.DeferTime, _DeferUpdatesAgent?.DeferLimit, deferCounter, onlyShowRebootPackage);
            return ShowPopup(supportDefer, supportLater, messages.msg, messages.title, appName, detectDND, autoClose, messages.isForceReboot);
        }

        /// <summary>
        /// Later without defer gives YesNoCancel. Defer gives YesNo, or OK alone when the attempts
        /// left are zero or less, for example a deferAttempt of 0. Neither gives OKCancel. A null
        /// agent leaves defer at YesNo.
        /// </summary>
        private MessageBoxButtons GetPopupButtonOption(bool supportDefer, bool supportLater)
        {
            MessageBoxButtons popupBtn = MessageBoxButtons.OKCancel;
            var deferAttempt = _DeferUpdatesAgent?.GetDeferAttempt();
            if (supportLater && !supportDefer)
            {
                popupBtn = MessageBoxButtons.YesNoCancel;
            }
            else if (supportDefer)
            {
                popupBtn = MessageBoxButtons.YesNo;
                if (deferAttempt.HasValue && deferAttempt.Value <= 0)
                {
                    popupBtn = MessageBoxButtons.OK;
                }
            }
            return popupBtn;
        }

        /// <summary>
        /// Returns false for a missing file. Otherwise it returns true only when FileValidator
        /// reports TRUSTED.
        /// </summary>
        public static bool ValidateEvritraSignature(string file)
        {
            bool isValid = false;
            if (File.Exists(file))
            {
                isValid  =  (FileValidator.GetTrustStatus(file) == TrustStatus.TRUSTED);
            }
            return isValid;
        }
    }
}
