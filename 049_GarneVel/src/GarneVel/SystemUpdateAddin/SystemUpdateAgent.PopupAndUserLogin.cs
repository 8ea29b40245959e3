/*
 * Handles the user-facing side of system updates. ShowPopup builds a JSON request and runs the
 * SUMessageBox.exe helper that sits beside this assembly, then turns the helper's exit code into a
 * dialog result; if the helper fails its signature check, it shows a WinForms MessageBox instead.
 * OnUserLoginEvent decides at logon whether to unload at once, defer through a one-time scheduled
 * task, replay a missed weekly schedule, or resume pending work through CheckUpdateTasklist.
 * CheckUpdateTasklist reads the stored update-task stage from UpateTaskListDataBase, reports
 * progress, and passes refreshed pending updates to DownloadAndInstallAction, with
 * IsCheckUpdateTaskRunning guarding against re-entry. SeparateListByRebootType and the recursive
 * FilterCoreqReboot sort pending update IDs by their reboot needs, while IsNeedRunScheduleTask and
 * WeeklyTaskHasRun compare a registry timestamp with the Task Scheduler's last run time.
 */
using Telrevex.XmlPackageProcessor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using GarneVel.SystemUpdateAddin.Config;
using TaskScheduler;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using System.Windows.Forms;
using Telrevex.Util;
using System.IO;
using GarneVel.SystemUpdateAddin.PayloadTypes;
using Newtonsoft.Json;
using ProcessUtil = Evritra.VantageService.Utilities.ProcessUtil;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Evritra.VantageService.Utilities.Impersonate;
using System.Threading.Tasks;
using Common.IOWrappers;
using NotificationManager = Rendavan.Engine.NotificationManager;
using Update = Rendavan.Beans.Update;

namespace GarneVel.SystemUpdateAddin
{
    public partial class SystemUpdateAgent
    {
        /// <summary>
        /// Shows the update prompt and returns the chosen button as a Win32DialogResult.
        /// supportDefer and supportLater choose the button layout through GetPopupButtonOption, and
        /// hasRestartUpdate chooses the primary button caption. detectDND asks the helper to cancel
        /// while do-not-disturb is on for the matching app, and autoClose is passed through
        /// unchanged. The call blocks until the helper process exits, and a second helper run may
        /// follow it.
        /// </summary>
        private SUMessageBox.Win32DialogResult ShowPopup(bool supportDefer, bool supportLater, string message, string warning, string appName = null, bool detectDND = false, bool autoClose = true, bool hasRestartUpdate = true)
        {
            // Both the helper branch and the fallback branch overwrite this before the method
            // returns.
            var result = SUMessageBox.Win32DialogResult.NO_Cancel;
            // With no explicit appName, the title comes from the current app name in the update
            // task database. The ToLower call on the next line needs that value to be non-null.
            string appNameToShow = appName == null ? Rendavan.Engine.UpateTaskListDataBase.Instance.CurrentAppName : appName;
            // A case-insensitive match on this one fixed name swaps in a display-name constant for
            // the title.
            if (appNameToShow.ToLower().Equals("Baiying".ToLower()))
            {
                appNameToShow = CURRENT_BAIYING_APP_NAME;
            }

            // Any exception here, such as a version string that Version.Parse rejects, is
            // swallowed, and the title chosen above stays as it is.
            try
            {
                // The installed app version is checked only when the name came from the database;
                // an explicit appName is always shown as given.
                if (appName == null)
                {
                    bool lebranded = false;
                    // lebranded is filled in by reference together with the returned version
                    // string.
                    string vantageVersion = GetCurrentVantageVersion(ref lebranded);

                    if (!string.IsNullOrEmpty(vantageVersion))
                    {
                        Version currentVersion = Version.Parse(vantageVersion.Replace(",", "."));
                        if (!lebranded && currentVersion.CompareTo(Version.Parse("4.8.92.0")) < 0)
                        {
                            appNameToShow = OLD_UAP_NAME;
                        }
                    }
                }
            }
            catch (Exception) { }

            // The comparison below is exact, so only the locale strings "ar" and "he" switch the
            // helper to right-to-left layout.
            bool isRightToLeft = false;
            string locale = NotificationManager.GetCurrentLocale();
            if (!string.IsNullOrEmpty(locale))
            {
                // RTL languages
                if (locale.Equals("ar") || locale.Equals("he"))
                {
                    isRightToLeft = true;
                }
            }

            // The helper must sit in the executing assembly's directory, and its signature decides
            // whether it runs or the MessageBox fallback is used.
            string popupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SUMessageBox.exe";
            bool isSignatureValid = ValidateEvritraSignature(popupPath);

            bool cancelInDnd = false;

            // Each known app name reads its own do-not-disturb setting from HypothesisSettings.
            // Any other title, or detectDND false, leaves cancelInDnd false.
            if (detectDND)
            {
                if (appNameToShow == CURRENT_UAP_NAME)
                {
                    cancelInDnd = HypothesisSettings.GetInstance().CancelUpdateDueToDND;
                }
                else if (appNameToShow == CURRENT_LE_UAP_NAME)
                {
                    // For this app the setting applies only on a dock-attach trigger or when the
                    // defer-update setting is unset (null).
                    cancelInDnd = HypothesisSettings.GetInstance().LE_CancelUpdateDueToDND && (_triggerType == TriggerType.DockAttachEvent || _DeferUpdatesAgent.DeferUpdateEnabled == null);
                }
                else if (appNameToShow == CURRENT_BAIYING_APP_NAME)
                {
                    cancelInDnd = HypothesisSettings.GetInstance().Baiying_CancelUpdateDueToDND;
                }
                else if (appNameToShow == CURRENT_LDM_APP_NAME)
                {
                    // For this app the setting applies only when the defer-update setting is null,
                    // whatever the trigger.
                    cancelInDnd = HypothesisSettings.GetInstance().LDO_CancelUpdateDueToDND && _DeferUpdatesAgent.DeferUpdateEnabled == null;
                }
            }

            if (isSignatureValid)
            {
                // The same launcher serves both the prompt and the optional clear-badge run below,
                // and it is disposed after both.
                using (ProcessUtil.ProcessLauncher processLauncher = new ProcessUtil.ProcessLauncher())
                {
                    // Every caption is a localised string looked up by key in the NLS repository.
                    // The finished request travels to the helper on its command line.
                    SUMessageBox.SUMessageBoxRequest request = new SUMessageBox.SUMessageBoxRequest
                    {
                        Title = appNameToShow,
                        Message = message,
                        Warning = warning,
                        RightToLeft = isRightToLeft,
                        CompanyName = _ADPolicyAgentWrapper.CompanyName,
                        CompanyLogoName = NotificationManager.GetCustomizedLogoName(new DirectoryWrapper()),
                        AccCloseName = NotificationManager.GetStringFromNLSRepository("acc_close"),
                        AccCompanyLogoName = NotificationManager.GetStringFromNLSRepository("acc_company_logo"),
                        CancelInDND = cancelInDnd,
                        AutoClose = autoClose,
                        PrimaryButton = hasRestartUpdate ? NotificationManager.GetStringFromNLSRepository("install_and_restart") : NotificationManager.GetStringFromNLSRepository("AU_INSTALL_NOW_TEXT"),
                    };
                    // Only automatic updates titled with CURRENT_LE_UAP_NAME also carry a badge
                    // request from GetBadgeRequest.
                    if (_triggerType == TriggerType.AutoUpdate && request.Title == CURRENT_LE_UAP_NAME)
                    {
                        request.AppServiceRequest = GetBadgeRequest();
                    }
                    // OK hides the close button. OKCancel adds Cancel. YesNo adds Later and hides
                    // close. YesNoCancel adds both Cancel and Later. Any other layout adds No and
                    // hides close.
                    switch (GetPopupButtonOption(supportDefer, supportLater))
                    {
                        case MessageBoxButtons.OK:
                            request.IsCloseBtnVisible = false;
                            break;
                        case MessageBoxButtons.OKCancel:
                            request.SecondaryButton = NotificationManager.GetStringFromNLSRepository("CANCEL_TEXT");
                            break;
                        case MessageBoxButtons.YesNo:
                            request.ThirdButton = NotificationManager.GetStringFromNLSRepository("later_text");
                            request.IsCloseBtnVisible = false;
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            request.SecondaryButton = NotificationManager.GetStringFromNLSRepository("CANCEL_TEXT");
                            request.ThirdButton = NotificationManager.GetStringFromNLSRepository("later_text");
                            break;
                        default:
                            request.SecondaryButton = NotificationManager.GetStringFromNLSRepository("NO_TEXT");
                            request.IsCloseBtnVisible = false;
                            break;
                    }

                    // The output of ToJson is passed through JsonConvert.SerializeObject once more
                    // and then turned into a command-line argument string.
                    string args = CovertJsonToAgrumentString(JsonConvert.SerializeObject(request.ToJson()));
                    Process proc = processLauncher.LaunchUserProcess(popupPath, args, null, true, false);

                    IntPtr h = proc.Handle; // make sure "proc" obtains handle of the started process
                    // There is no timeout here; the calling thread waits for as long as the helper
                    // runs.
                    proc.WaitForExit();
                    int exitCode = proc.ExitCode;
                    proc.Dispose();

                    // An exit code outside these nine known results is logged, and then
                    // Environment.Exit ends this whole process with exit code 1, so control never
                    // reaches the return that follows.
                    if (!(exitCode.Equals((int)SUMessageBox.Win32DialogResult.Yes) ||
                        exitCode.Equals((int)SUMessageBox.Win32DialogResult.OK) ||
                        exitCode.Equals((int)SUMessageBox.Win32DialogResult.Cancel) ||
                        exitCode.Equals((int)SUMessageBox.Win32DialogResult.Later) ||
                        exitCode.Equals((int)SUMessageBox.Win32DialogResult.ManualClose) ||
                        exitCode.Equals((int)SUMessageBox.Win32DialogResult.PopupFail) ||
                        exitCode.Equals((int)SUMessageBox.Win32DialogResult.YesNo) ||
                        exitCode.Equals((int)SUMessageBox.Win32DialogResult.OkCancel) ||
                        exitCode.Equals((int)SUMessageBox.Win32DialogResult.YesNoCancel))
                        )
                    {
                        LogUtil.Logger.Info("Popup Dialog Exit abnormal with ExitCode: " + exitCode.ToString());
                        Environment.Exit(1);
                        return result;
                    }

                    // Only a Yes answer triggers a second helper run, which sends the clear-badge
                    // request from GetClearBadgeRequest.
                    if (exitCode == ((int)SUMessageBox.Win32DialogResult.Yes))
                    {
                        // some branches use scheduled task to delay launch addin,
                        // clear notification and badges may conflict with RunUpdateTask2Service made notification and badges.
                        if (_triggerType != TriggerType.DockAttachEvent && _triggerType != TriggerType.RunonceTask)
                        {
                            // The exit code of the clear-badge run is only logged and does not
                            // affect the returned result.
                            args = CovertJsonToAgrumentString(JsonConvert.SerializeObject(GetClearBadgeRequest().ToJson()));
                            proc = processLauncher.LaunchUserProcess(popupPath, args, null, true, false);
                            h = proc.Handle; // make sure "proc" obtains handle of the started process
                            proc.WaitForExit();
                            LogUtil.Logger.Info(String.Format("ClearBadges request sent by {0}, exit code:{1}", _triggerType, proc.ExitCode));
                            proc.Dispose();
                        }
                    }
                    else if (_triggerType == TriggerType.AutoUpdate && request.Title == CURRENT_UAP_NAME)
                    {
                        // For automatic updates titled CURRENT_UAP_NAME, a prompt that failed, was
                        // closed, was deferred or was cancelled leaves a notification-center entry
                        // through SendAddNotificationRequest. Other codes add nothing.
                        switch (exitCode)
                        {
                            case (int)SUMessageBox.Win32DialogResult.PopupFail: // addin may not able to display popup.
                            case (int)SUMessageBox.Win32DialogResult.ManualClose: // user close message box manually, hold user's temporary operation.
                            case (int)SUMessageBox.Win32DialogResult.Later: // user choose remind later, hold user's temporary operation.
                            case (int)SUMessageBox.Win32DialogResult.Cancel: // user choose cancel, hold user's temporary operation.
                                if (SendAddNotificationRequest())
                                {
                                    LogUtil.Logger.Info(String.Format("AddNotificationRequest sent by {0}, exit code: {1}", _triggerType, exitCode));
                                }
                                break;
                        }
                    }
                    // The exit code is cast straight to the enum, so the caller sees the helper's
                    // own codes, including Later, ManualClose and PopupFail.
                    result = (SUMessageBox.Win32DialogResult)exitCode; //retrun exit code for btn choice.
                }
            }
            else
            {
                // Fallback path: a standard MessageBox on the default desktop, with supportLater
                // forced to false so no Later layout is offered.
                LogUtil.Logger.Warn("Certificate validation failed - " + popupPath);
                using (new ImpersonateHelper())
                {
                    MessageBoxButtons buttons = GetPopupButtonOption(supportDefer, false);
                    DialogResult selection = MessageBox.Show(message,
                                appNameToShow,
                                buttons,
                                MessageBoxIcon.Exclamation,
                                MessageBoxDefaultButton.Button1,
                                MessageBoxOptions.DefaultDesktopOnly);
                    // Only OK or Yes map to Yes; every other choice, including No, becomes Cancel.
                    // This path therefore never returns Later, ManualClose or PopupFail.
                    result = (DialogResult.OK == selection || DialogResult.Yes == selection) ? SUMessageBox.Win32DialogResult.Yes : SUMessageBox.Win32DialogResult.Cancel;
                }
            }
            return result;
        }

        /// <summary>
        /// Sends the composed notification request through _suRpcClient and reads the reply as a
        /// Response. A non-zero ErrorCode is logged with its description and gives false.
        /// </summary>
        private bool SendAddNotificationRequest()
        {
            try
            {
                string request = ComposeAddNotificationRequest();
                Response response = JsonConvert.DeserializeObject<Response>(_suRpcClient.MakeRequest(request));
                // A null response gives a null ErrorCode, which is not equal to 0, so it is logged
                // and counted as a failure.
                if (response?.ErrorCode != 0)
                {
                    LogUtil.Logger.Warn(String.Format("Something went wrong when get AddNotificationResponse, ErrorCode: {0}, ErrorDesc: {1}.", response?.ErrorCode, response?.ErrorDesc));
                    return false;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn(String.Format("Failed to send AddNotificationRequest: {0}.", e.Message));
            }
            return true;
        }

        /// <summary>
        /// Builds the notification-center RPC message. An AddNotificationRequest is serialized to
        /// JSON and placed as a string in a CalcRequest, which is then serialized again.
        /// </summary>
        private string ComposeAddNotificationRequest()
        {
            // A new GUID is made on each call and used as the notification Id and inside the body
            // and Learn More protocol links, so those two links carry this notification's Id.
            Guid notificationId = Guid.NewGuid();
            AddNotificationRequest notificationRequest = new AddNotificationRequest
            {
                Id = notificationId,
                Title = NotificationManager.GetStringFromNLSRepository("NEW_UPDATES_AVAILABLE_TITLE"),
                Content = NotificationManager.GetStringFromNLSRepository("NEW_UPDATES_AVAILABLE_CONTENT"),
                Actions = new WebAppNotificationActions
                {
                    Body = new WebAppNotificationAction
                    {
                        Name = null,
                        Param = string.Format("evritra-vantage3:system-updates?source=COMPANIONMESSAGE&cid=ww:apps:blegki&buttonClicked=Launch&activationType=protocol&notificationid={0}", notificationId)
                    },
                    Buttons = new List<WebAppNotificationAction>
                    {
                        new WebAppNotificationAction
                        {
                            // The body action has no name, while the Learn More button has a
                            // localised name and differs from the body only in its buttonClicked
                            // value.
                            Name = NotificationManager.GetStringFromNLSRepository("LEARN_MORE_TEXT"),
                            Param = string.Format("evritra-vantage3:system-updates?source=COMPANIONMESSAGE&cid=ww:apps:blegki&buttonClicked=Content&activationType=protocol&notificationid={0}", notificationId)
                        },
                        new WebAppNotificationAction
                        {
                            Name = NotificationManager.GetStringFromNLSRepository("DISMISS_TEXT"),
                            Type = "background",
                            Param = "Notificationid=3706C6B6-FC4A-4A7A-9570-5A2B52721A61&buttonClicked=Dismiss&activationType=background"
                        }
                    }
                }
            };
            // Payload holds the inner JSON as a string, so it appears escaped inside the outer
            // JSON returned below.
            CalcRequest calcRequest = new CalcRequest
            {
                Contract = "NotificationCenter",
                Command = "Add-Notification",
                Payload = JsonConvert.SerializeObject(notificationRequest)
            };
            return JsonConvert.SerializeObject(calcRequest);
        }

        /// <summary>
        /// Handles a user logon. Every path except the already-running early return ends by
        /// clearing the running flag and unloading the addin. Only the online paths, and paths that
        /// threw an exception, first hold the keep-alive for five minutes.
        /// </summary>
        public async Task OnUserLoginEvent()
        {
            try
            {
                // The addin clears its running flag and unloads at once when none of the three app
                // installs is found and the machine is not controlled by LDM.
                if (!EnvironmentUtilities.IsVantageInstalled() && !EnvironmentUtilities.IsVantageLEInstalled() && !EnvironmentUtilities.IsBaiyingInstalled() && !Rendavan.Environment.EnvironmentManager.Instance.IsControlledByLDM())
                {
                    LogUtil.Logger.Info("OnRegistryChangeEvent Vantage not installed!");
                    Set_IsInstancesRunning(false);
                    UnloadAddin(false);
                    return;
                }

                // When another instance is flagged as running, this call returns without
                // unloading, cancelling keep-alive or touching the flag.
                if (Get_IsInstancesRunning())
                {
                    LogUtil.Logger.Info("userloginaction instances is running!");
                    return;
                }
                else if (!IsNetworkAvailable())
                {
                    // Offline path: the addin stays alive while detect-install runs. If the stored
                    // stage is Initialized, CheckedUpdate or DownloadedUpdate, a one-time
                    // pending-update task is scheduled instead of downloading now. The addin then
                    // unloads without the five-minute wait.
                    LogUtil.Logger.Info("OnUserLoginEvent internet is not connected start!");
                    Evritra.VantageService.Utilities.Addin.AddinEnvironment.RequestKeepAlive();
                    Rendavan.Engine.UpateTaskListDataBase.Instance.BeginToDetectInstall(SystemUpdate_DetectInstallCallBack);
                    string updateTaskStage = Rendavan.Engine.UpateTaskListDataBase.Instance.GetUpdateTaskStage();
                    LogUtil.Logger.Info("OnUserLoginEvent get update task stage :" + updateTaskStage);
                    if (Rendavan.Engine.UpdateTaskStage.Initialized.ToString() == updateTaskStage ||
                        Rendavan.Engine.UpdateTaskStage.CheckedUpdate.ToString() == updateTaskStage ||
                        Rendavan.Engine.UpdateTaskStage.DownloadedUpdate.ToString() == updateTaskStage)
                    {
                        LogUtil.Logger.Info("OnUserLoginEvent Create PendingUpdateOnceScheduleTask!");
                        CreatePendingUpdateOnceScheduleTask();
                    }
                    LogUtil.Logger.Info("OnUserLoginEvent internet is not connected end!");
                    Set_IsInstancesRunning(false);
                    CancelKeepAlive();
                    UnloadAddin(false);
                    return;
                }
                else
                {
                    // Tags metrics from this run as login-triggered before either online branch
                    // runs.
                    Rendavan.Util.MetricEventFactory.LaunchMode = Rendavan.Util.MetricEventFactory.Constants.Trigger.Login.ToString();

                    // If the weekly task ran later than the recorded run time, the weekly schedule
                    // handler runs instead. The running flag is cleared before OnScheduleEvent,
                    // whereas the other branch sets it before CheckUpdateTasklist.
                    if (IsNeedRunScheduleTask())
                    {
                        LogUtil.Logger.Info("There is possible schedule task missing, so try to run additional schedule task!");
                        Set_IsInstancesRunning(false);
                        await OnScheduleEvent(ConfigScheduleTaskSubscription.WeeklyTaskName);
                    }
                    else
                    {
                        Set_IsInstancesRunning(true);
                        Evritra.VantageService.Utilities.Addin.AddinEnvironment.RequestKeepAlive();
                        await CheckUpdateTasklist();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("userloginaction Exception: " + e.ToString());
            }
            // Reached after both online branches and after any caught exception. The keep-alive is
            // held for 300000 ms, which is five minutes, before it is cancelled and the addin
            // unloads.
            Set_IsInstancesRunning(false);
            LogUtil.Logger.Info("OnUserLoginEvent wait 5 minutes to unload.");
            await Task.Delay(5 * 60 * 1000);
            CancelKeepAlive();
            UnloadAddin(false);
        }

        /// <summary>
        /// Returns true only when the registry value LastScheduleRunning parses and the weekly task
        /// under _ScheduleTaskPath has a LastRunTime strictly later than it; the log calls this a
        /// possibly missed schedule run. A missing value, a missing task or any exception gives
        /// false.
        /// </summary>
        private bool IsNeedRunScheduleTask()
        {
            bool isNeed = false;
            try
            {
                string lastScheduleRunning = RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\Evritra\\SystemUpdateAddin", "LastScheduleRunning");
                if (string.IsNullOrEmpty(lastScheduleRunning))
                {
                    return false;
                }

                // DateTime.Parse uses the current culture. A value it cannot read throws, the
                // catch below swallows it, and the method gives false.
                DateTime lastRunningTime = DateTime.Parse(lastScheduleRunning);

                if (ConfigScheduledTask.Tool_Schedule.IsExists(_ScheduleWeeklyTaskName, _ScheduleTaskPath))
                {
                    IRegisteredTaskCollection taskCollection = ConfigScheduledTask.Tool_Schedule.GetAllTasks(_ScheduleTaskPath);
                    if (taskCollection != null)
                    {
                        // The task collection is 1-based, so i runs from 0 to Count-1 and reads
                        // index i + 1. With Count 3, items 1, 2 and 3 are read. The loop stops at
                        // the first task whose name matches.
                        for (int i = 0; i < taskCollection.Count; i++)
                        {
                            IRegisteredTask task = taskCollection[i + 1]; //min index is 1 not 0
                            if (task.Name.Equals(_ScheduleWeeklyTaskName))
                            {
                                DateTime tastLastRunTime = task.LastRunTime;
                                LogUtil.Logger.Info("Found last record schedule run time is " + lastRunningTime.ToString("s") + ", last schedule run time is " + tastLastRunTime.ToString("s"));
                                // Equal times do not count; only a task run strictly after the
                                // recorded time sets the flag.
                                if (tastLastRunTime > lastRunningTime)
                                {
                                    LogUtil.Logger.Info("Last record schedule run time is early than last schedule run time. Possible missing schedule task.");
                                    isNeed = true;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                //swallow all exceptions.
            }

            return isNeed;
        }

        /// <summary>
        /// The reverse of IsNeedRunScheduleTask. It returns true when the recorded
        /// LastScheduleRunning is strictly after the weekly task's LastRunTime and is not in the
        /// future. A null task, an empty registry value or any exception gives false.
        /// </summary>
        private bool WeeklyTaskHasRun()
        {
            bool hasRun = false;
            try
            {
                IRegisteredTask task = _ScheduleUpdateAgent.GetWeeklyScheduleTask();
                if (task != null)
                {
                    string lastScheduleRunning = RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, "SOFTWARE\\WOW6432Node\\Evritra\\SystemUpdateAddin", "LastScheduleRunning");
                    if (!string.IsNullOrEmpty(lastScheduleRunning))
                    {
                        DateTime lastRunningTime = DateTime.Parse(lastScheduleRunning);
                        DateTime now = DateTime.Now;
                        LogUtil.Logger.Info("The current time is " + now.ToString("s"));
                        // A recorded time at or after the current time counts as invalid and
                        // leaves hasRun false.
                        if (now > lastRunningTime)
                        {
                            DateTime lastTaskRunTime = task.LastRunTime;
                            LogUtil.Logger.Info("Last recorded run time of weekly task is " + lastRunningTime.ToString("s") + ", last weekly schedule run time is " + lastTaskRunTime.ToString("s"));
                            if (lastRunningTime > lastTaskRunTime)
                            {
                                LogUtil.Logger.Info("The last recorded run time is later than the last schedule run time");
                                hasRun = true;
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("The last recorded run time is invalid because it is later than the current time.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("Exception when checking if weekly task has run: " + e.Message);
            }
            return hasRun;
        }

        /// <summary>
        /// Sends a zero-percent progress message that matches the stored stage. CheckedUpdate sends
        /// download progress, but only when GetCurrentStatusResponse returns null. DownloadedUpdate
        /// sends install progress. Any other stage sends nothing.
        /// </summary>
        private void ReportProgressByStage()
        {
            string updateTaskStage = Rendavan.Engine.UpateTaskListDataBase.Instance.GetUpdateTaskStage();
            LogUtil.Logger.Info("ReportProgressByStage get stage is " + updateTaskStage);
            if (Rendavan.Engine.UpdateTaskStage.CheckedUpdate.ToString() == updateTaskStage)
            {
                if (GetCurrentStatusResponse() == null)
                {
                    DownloadProgressResponse downloadProgressResponse = new DownloadProgressResponse();
                    // TotalNumber is the number of update statuses as a string; a null status list
                    // leaves it null rather than "0".
                    downloadProgressResponse.TotalNumber = Rendavan.Engine.UpateTaskListDataBase.Instance.GetUpdateStatusList()?.Length.ToString();
                    SendSystemUpdateStatusResponse(PROGRESS_TYPE.DownloadProgress, "0", null,
                        downloadProgressResponse, null);
                }
            }
            else if (Rendavan.Engine.UpdateTaskStage.DownloadedUpdate.ToString() == updateTaskStage)
            {
                InstallProgressResponse installProgressResponse = new InstallProgressResponse();
                SendSystemUpdateStatusResponse(PROGRESS_TYPE.InstallProgress, "0", null,
                    null, installProgressResponse);
            }
        }

        /// <summary>
        /// Resumes update work left by an earlier run. A set IsCheckUpdateTaskRunning makes the
        /// call return at once. The flag is set only after the version and history steps, and it is
        /// cleared on every later exit, including the empty-list return and after exceptions.
        /// </summary>
        public async Task CheckUpdateTasklist(Action<SystemUpdateOptions>[] systemUpdateOptions = null)
        {
            if (IsCheckUpdateTaskRunning)
            {
                return;
            }
            try
            {
                bool lebranded = false;
                // The installed app version is stored on EnvironmentManager before any stage logic
                // reads environment state.
                Rendavan.Environment.EnvironmentManager.CurrentUapVersion = GetCurrentVantageVersion(ref lebranded);

                if (!Rendavan.Environment.EnvironmentManager.Instance.IsShowRealResultSupported)
                {
                    Rendavan.Engine.UpateTaskListDataBase.Instance.WriteHistoryAfterRestart();
                }

                IsCheckUpdateTaskRunning = true;
                // The cached install percent is reset to 0 so that progress for this pass starts
                // from zero.
                Rendavan.Engine.UpateTaskListDataBase.Instance.SetCachedInstallPercent(0);

                // Progress is reported unless only a pending detect-install status is recorded;
                // IsDetectInstallFlag overrides that case and forces reporting.
                bool reportProgress = !Rendavan.Engine.UpateTaskListDataBase.Instance.IsOnlyExistPendingDetectInstallPendingStatus() ||
                    Rendavan.Engine.UpateTaskListDataBase.IsDetectInstallFlag;

                if (reportProgress)
                {
                    LogUtil.Logger.Info("CheckUpdateTasklist report progress by stage before detect install.");
                    ReportProgressByStage();
                }

                // The stage is re-read after BeginToDetectInstall, so the stage checks and the
                // second report below use whatever stage detect-install leaves.
                Rendavan.Engine.UpateTaskListDataBase.Instance.BeginToDetectInstall(SystemUpdate_DetectInstallCallBack);
                string updateTaskStage = Rendavan.Engine.UpateTaskListDataBase.Instance.GetUpdateTaskStage();
                LogUtil.Logger.Info("CheckUpdateTasklist after detect install get stage is " + updateTaskStage);
                if (reportProgress)
                {
                    LogUtil.Logger.Info("CheckUpdateTasklist report progress by stage after detect install.");
                    ReportProgressByStage();
                }

                // Stage None clears every BITS download job held by the downloader.
                if (Rendavan.Engine.UpdateTaskStage.None.ToString() == updateTaskStage)
                {
                    Common.telrevex_filedownloader.BITSDownloader.ClearAllJobs();
                }
                // handle the pending updates
                if (Rendavan.Engine.UpdateTaskStage.CheckedUpdate.ToString() == updateTaskStage ||
                    Rendavan.Engine.UpdateTaskStage.DownloadedUpdate.ToString() == updateTaskStage)
                {
                    // With nothing pending, the flag is cleared and the method returns before any
                    // download starts.
                    string[] taskpendinglist = Rendavan.Engine.UpateTaskListDataBase.Instance.GetTaskPendingUpdateList();
                    if (taskpendinglist == null || taskpendinglist.Length == 0)
                    {
                        IsCheckUpdateTaskRunning = false;
                        return;
                    }

                    // The pending list is refreshed first. Only a non-empty refreshed list goes on
                    // to DownloadAndInstallAction, tagged TriggerType.PendingTask and using the
                    // policy's DownloadBeforeConfirm setting.
                    string[] downloadinglist = await GetRefreshedPendingUpdateList(taskpendinglist);
                    if (downloadinglist != null && downloadinglist.Length > 0)
                    {
                        await DownloadAndInstallAction(downloadinglist, false, false, systemUpdateOptions, false, TriggerType.PendingTask, false, _ADPolicyAgentWrapper.DownloadBeforeConfirm);
                    }
                }
                else if (Rendavan.Engine.UpdateTaskStage.Initialized.ToString() == updateTaskStage ||
                    Rendavan.Engine.UpdateTaskStage.SearchStarted.ToString() == updateTaskStage ||
                    Rendavan.Engine.UpdateTaskStage.SearchAborted.ToString() == updateTaskStage)
                {
                    // A search that was only initialised, started or aborted is reset to None
                    // rather than resumed.
                    Rendavan.Engine.UpateTaskListDataBase.Instance.SetUpdateTaskStage(Rendavan.Engine.UpdateTaskStage.None);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception: CheckUpdateTasklist " + ex.Message);
            }

            IsCheckUpdateTaskRunning = false;
        }

        /// <summary>
        /// Sorts pending update GUIDs using the plugin database. REBOOT_REQUIRED or FORCE_REBOOT
        /// sets hasForceReboot, and REBOOT_REQUIRED also sets hasRestartUpdate. REBOOT_DELAYED sets
        /// hasRebootDelayed. The rest go to normalupdatelist unless a co-requisite needs a reboot.
        /// The flags are only ever set to true, so callers supply their starting values. On an
        /// exception, normalupdatelist keeps its incoming value.
        /// </summary>
        public Dictionary<string, Update> SeparateListByRebootType(string[] pendinglist,
            ref string[] normalupdatelist, ref bool hasRebootDelayed,
            ref bool hasForceReboot, ref bool hasRestartUpdate)
        {
            Dictionary<string, Update> updatedatabase = new Dictionary<string, Update>();
            try
            {
                Dictionary<Update, string> downloadingupdate = new Dictionary<Update, string>();
                Rendavan.Engine.PluginDataBase.Instance.GetPluginDataBase(ref updatedatabase, ref downloadingupdate);
                ArrayList normallist = new ArrayList();
                foreach (string guid in pendinglist)
                {
                    // GUIDs missing from the database are skipped and appear in neither the list
                    // nor the flags.
                    if (updatedatabase.ContainsKey(guid))
                    {
                        Update upd = updatedatabase[guid];
                        if (upd.Package.Reboot != null
                            && (RebootType.REBOOT_REQUIRED == upd.Package.Reboot.Type
                            || RebootType.FORCE_REBOOT == upd.Package.Reboot.Type))
                        {
                            hasForceReboot = true;
                            // hasRestartUpdate is set when any reboot-type update found is
                            // REBOOT_REQUIRED, whatever order the entries come in.
                            if (RebootType.REBOOT_REQUIRED == upd.Package.Reboot.Type)
                            {
                                hasRestartUpdate = true;
                            }
                        }
                        else if (upd.Package.Reboot != null && RebootType.REBOOT_DELAYED == upd.Package.Reboot.Type)
                        {
                            hasRebootDelayed = true;
                        }
                        else
                        {
                            // An update with no reboot of its own is still left out of the normal
                            // list when any co-requisite, at any depth, declares a reboot. Such an
                            // update sets no flag either.
                            if (FilterCoreqReboot(upd))
                            {
                                continue;
                            }
                            normallist.Add(guid);
                        }
                    }
                }
                // With pending A (required), B (delayed) and C (no reboot, no co-requisites),
                // normalupdatelist is {C}, and hasForceReboot, hasRestartUpdate and
                // hasRebootDelayed all become true.
                normalupdatelist = normallist.ToArray(typeof(string)) as string[];
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SeparateListByRebootType exception: " + e.Message);
            }
            return updatedatabase;
        }

        /// <summary>
        /// Depth-first search over co-requisites. It loads a missing detector first, which changes
        /// upd.Detector, and returns true at the first co-requisite with a delayed, required or
        /// forced reboot, whether found directly or through that co-requisite's own co-requisites.
        /// </summary>
        private bool FilterCoreqReboot(Update upd)
        {
            bool result = false;
            if (upd.Detector == null)
            {
                upd.LoadUpdateDetector(false);
            }

            // A detector that is still null after loading, or one with no co-requisite list, gives
            // false.
            if (upd.Detector != null && upd.Detector.CoreqUpdates != null)
            {
                foreach (var coreqUpd in upd.Detector.CoreqUpdates)
                {
                    if (coreqUpd.Package.Reboot != null
                        && (coreqUpd.Package.Reboot.Type == RebootType.REBOOT_DELAYED
                        || coreqUpd.Package.Reboot.Type == RebootType.REBOOT_REQUIRED
                        || coreqUpd.Package.Reboot.Type == RebootType.FORCE_REBOOT))
                    {
                        result = true;
                        break;
                    }
                    else
                    {
                        result = FilterCoreqReboot(coreqUpd);
                        if (result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }
    }
}
