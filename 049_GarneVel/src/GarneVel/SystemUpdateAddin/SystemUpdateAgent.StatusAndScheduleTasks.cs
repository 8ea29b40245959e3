/*
 * Builds the status and control replies that the update agent returns to clients, and sets up the
 * scheduled tasks that start background update checks. ConstructSystemUpdateStatusResponse reads
 * the shared task stage, cached install percentage, reboot flag and last check result from the
 * UpateTaskListDataBase singleton. It copies the caller's progress snapshot into the reply and,
 * once progress is being reported or work has finished, adds per-package details from
 * GetUpdateTaskList. SystemUpdate_ControlUpdateProgress passes cancel, pause and resume commands
 * to PluginController and resets that same stored state. Its CancelSearch branch sets
 * IsCancelingWhenChecking, which the status builder reports and later clears.
 * CreateScheduleSubscription uses registry values, a marker folder and the LDM control state to
 * decide whether to create a one-off task and which schedule and deferral tasks to keep or delete.
 */
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using GarneVel.SystemUpdateAddin.Config;
using GarneVel.SystemUpdateAddin.Defer;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Logic;
using Rendavan.Util;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.Util.Enum;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.RegistryUtil;
using Microsoft.Win32.TaskScheduler;


namespace GarneVel.SystemUpdateAddin
{


    public partial class SystemUpdateAgent
    {
        /// <summary>
        /// Percentage is passed through as text into whichever progress block matches progresstype.
        /// The other snapshot arguments may be null, and then their block stays unset. Any
        /// exception inside the try becomes an UnexpectedFailure status code, so callers always get
        /// a response object, though fields set before the exception are kept.
        /// </summary>
        public SystemUpdateStatusResponse ConstructSystemUpdateStatusResponse(
            PROGRESS_TYPE progresstype,
            string Percentage,
            SearchProgressResponse searchprogress,
            DownloadProgressResponse downloadprogress,
            InstallProgressResponse installprogress, Action<SystemUpdateOptions>[] systemUpdateOptions = null)
        {
            SystemUpdateStatusResponse systemUpdateStatusResponse = new SystemUpdateStatusResponse();
            // The status starts as Success and may be overwritten later in this order:
            // DownloadAndInstallCanceled, then LastCheckForUpdatesCanceled, then UnexpectedFailure
            // on an exception. The last one set wins.
            systemUpdateStatusResponse.StatusCode = Convert.ToUInt32(ProgressThread.ResultStatus.Success).ToString();
            // The schedule-cancel check runs only when option delegates are passed and the
            // resulting options turn on CheckScheduleUpdateStatus. With a null array it is skipped
            // entirely.
            if (systemUpdateOptions != null && SystemUpdateOptions.ConfigOptionsOrDefault(systemUpdateOptions).CheckScheduleUpdateStatus)
            {
                if (ScheduleUpdate.ScheduleUpdateStatusManager.Instance.Status == ScheduleUpdate.ScheduleUpdateStatus.DownloadAndInstallCanceled)
                {
                    systemUpdateStatusResponse.StatusCode = Convert.ToUInt32(ProgressThread.ResultStatus.DownloadAndInstallCanceled).ToString();
                }
            }
            try
            {
                string taskStage = UpateTaskListDataBase.Instance.GetUpdateTaskStage();
                // Once the stored stage is back to NotRunning, a cancel requested during a search
                // counts as finished. The flag set by CancelSearch is therefore cleared here,
                // before it is tested below.
                if (UpdateTaskStage.NotRunning.ToString() == taskStage)
                {
                    IsCancelingWhenChecking = false;
                    LogUtil.Logger.Info("IsCancelingWhenChecking set false!");
                }
                if (IsCancelingWhenChecking == true)
                {
                    systemUpdateStatusResponse.StatusCode = Convert.ToUInt32(ProgressThread.ResultStatus.LastCheckForUpdatesCanceled).ToString();
                }
                // A running search, or an install held back by error conditions, is reported to
                // the client as the InstallTaskDownloadStarted stage. Every other stored stage
                // string is passed through unchanged.
                if (UpdateTaskStage.SearchTaskStarted.ToString() == taskStage || UpdateTaskStage.InstallTaskErrorConditionsExists.ToString() == taskStage)
                {
                    systemUpdateStatusResponse.status = UpdateTaskStage.InstallTaskDownloadStarted.ToString();
                }
                else
                {
                    systemUpdateStatusResponse.status = taskStage;
                }
                // The plugin version is read from the named DLL next to this assembly and joined
                // as major.minor.build.private, for example 1.2.3.4. If the file is missing,
                // pluginVersion stays unset.
                string pluginpath = Path.GetDirectoryName(Assembly.GetAssembly(GetType()).Location) + @"\EvritraSystemUpdateAddin.dll";
                if (File.Exists(pluginpath))
                {
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(pluginpath);
                    systemUpdateStatusResponse.pluginVersion = info.ProductMajorPart.ToString() + "." + info.ProductMinorPart.ToString() + "." + info.ProductBuildPart.ToString() + "." + info.ProductPrivatePart.ToString();
                }
                switch (progresstype)
                {
                    // For detect-install progress, the supplied percentage fills
                    // detectInstallProgress. The install block uses the cached install percentage
                    // from the task list store instead.
                    case PROGRESS_TYPE.DetectInstallProgress:
                        systemUpdateStatusResponse.detectInstallProgress = new DetectInstallProgress() { ProgressinPercentage = Percentage };
                        int percentage = new UpateTaskListDataBase().GetCachedInstallPercent();
                        systemUpdateStatusResponse.installprogress = new InstallProgress() { ProgressinPercentage = percentage.ToString() };
                        break;
                    case PROGRESS_TYPE.SearchProgress:
                        if (null != searchprogress)
                        {
                            systemUpdateStatusResponse.searchprogress = new SearchProgress() { CurrentStep = searchprogress.CurrentStep.ToString(), ProgressinPercentage = Percentage };
                        }
                        break;

                    case PROGRESS_TYPE.DownloadProgress:
                        if (null != downloadprogress)
                        {
                            // PendingDownloadPackagesNumber is filled from the snapshot's
                            // TotalNumber, and DownloadedSize from its DownloadSize.
                            systemUpdateStatusResponse.downloadprogress = new DownloadProgress() { DownloadedSize = downloadprogress.DownloadSize, TotalSize = downloadprogress.TotalSize, ProgressinPercentage = Percentage, PendingDownloadPackagesNumber = downloadprogress.TotalNumber };
                        }
                        break;
                    case PROGRESS_TYPE.InstallProgress:
                        if (null != installprogress)
                        {
                            // InstalledpackagesNumber comes from the snapshot's DownloadNumber,
                            // and the pending count from its TotalNumber.
                            systemUpdateStatusResponse.installprogress = new InstallProgress() { CurrentlyInstallPackageID = installprogress.PackageID, InstalledpackagesNumber = installprogress.DownloadNumber, PendingInstallPackagesNumber = installprogress.TotalNumber, ProgressinPercentage = Percentage };
                        }
                        break;
                    // Any other progress type, None included, resets the cached install percentage
                    // to 0.
                    default:
                        UpateTaskListDataBase.Instance.SetCachedInstallPercent(0);
                        break;
                }
                // Package details and the last check-for-updates result are attached while
                // progress reporting is on, or once a download or install task has completed.
                // Search progress and None never get the item list, but they still get the check
                // result.
                if (_IsReportProgress || UpdateTaskStage.DownloadTaskCompleted.ToString() == taskStage || UpdateTaskStage.InstallTaskCompleted.ToString() == taskStage)
                {
                    if (PROGRESS_TYPE.SearchProgress != progresstype && PROGRESS_TYPE.None != progresstype)
                    {
                        PackageItem[] itemlist = this.GetUpdateTaskList();
                        if (null != itemlist && itemlist.Length > 0)
                        {
                            systemUpdateStatusResponse.itemlist = itemlist;
                            // RebootNeeded is set only when the store says a reboot is needed, the
                            // system has not restarted since, no check or install is running, and
                            // the item list is non-empty.
                            if (UpateTaskListDataBase.Instance.GetRebootNeeded() && !SystemStateManager.IsSystemRestarted() && !IsCheckingOrInstalling)
                            {
                                systemUpdateStatusResponse.RebootNeeded = true;
                            }
                        }
                    }
                    systemUpdateStatusResponse.checkforupdatesresult = UpateTaskListDataBase.Instance.GetCheckForUpdatesResult();
                }
                else if (PROGRESS_TYPE.None == progresstype && UpdateTaskStage.DownloadTaskCompleted.ToString() == taskStage && GetInstanceRunningValue())
                {
                    int percentage = UpateTaskListDataBase.Instance.GetCachedInstallPercent();

                    systemUpdateStatusResponse.installprogress = new InstallProgress() { ProgressinPercentage = percentage.ToString() };
                }
                else if (PROGRESS_TYPE.None == progresstype && (UpdateTaskStage.DownloadTaskCompleted.ToString() != taskStage || GetInstanceRunningValue() == false))
                {
                    UpateTaskListDataBase.Instance.SetCachedInstallPercent(0);
                }
                systemUpdateStatusResponse.trigger = this.GetTrigger();
            }
            catch (Exception ex)
            {
                systemUpdateStatusResponse.StatusCode = Convert.ToUInt32(ProgressThread.ResultStatus.UnexpectedFailure).ToString();
                LogUtil.Logger.Info("Exception: ConstructSystemUpdateStatusResponse " + ex.Message);
            }
            return systemUpdateStatusResponse;
        }

        /// <summary>
        /// Joins the stored per-package status list with the plugin database by package ID to build
        /// PackageItem entries. Packages missing from the plugin database are skipped without using
        /// up an index, so PackageItemIndex runs without gaps from 0. Returns null when no status
        /// list is stored, and an empty array when nothing matches.
        /// </summary>
        private PackageItem[] GetUpdateTaskList()
        {
            UpdateStatusItem[] updateStatusList = UpateTaskListDataBase.Instance.GetUpdateStatusList();
            if (null != updateStatusList)
            {
                Dictionary<string, Update> databaseUpdateList = new Dictionary<string, Update>();
                Dictionary<Update, string> DataBaseBundlePackageIds = new Dictionary<Update, string>();
                // Fills databaseUpdateList, keyed by package ID, which the lookup below depends
                // on.
                PluginDataBase.Instance.GetPluginDataBase(ref databaseUpdateList, ref DataBaseBundlePackageIds);
                int index = 0;
                ArrayList itemsList = new ArrayList();
                foreach (UpdateStatusItem item in updateStatusList)
                {
                    if (databaseUpdateList.ContainsKey(item.PackageID))
                    {
                        PackageItem detailitem = new PackageItem();
                        detailitem.PackageItemIndex = index.ToString();
                        detailitem.PackageID = item.PackageID;


                        detailitem.PackageState = UpateTaskListDataBase.GetStatusStringForResponse(item.Status);
                        // A package that was waiting for a reboot is reported as installing once
                        // the system has restarted. This replaces the state string mapped from its
                        // stored status.
                        if (item.Status == UpdateTaskStatus.InstallTaskRebootRequired.ToString() && SystemStateManager.IsSystemRestarted() == true)
                        {
                            detailitem.PackageState = "installing";
                        }

                        Update update = databaseUpdateList[item.PackageID];
                        detailitem.PackageName = update.Package.Name;
                        detailitem.PackageDisplayName = update.Title;
                        detailitem.PackageVersion = update.Package.Version;
                        detailitem.DiskSpaceRequired = update.DiskSpaceNeeded.ToString();
                        detailitem.PackageVendor = update.Package.Vendor.VendorValue;

                        // The install date comes from the engine database's copy of the update and
                        // is treated as ticks. It is formatted with the sortable "s" pattern,
                        // yyyy-MM-ddTHH:mm:ss.
                        Update updateFromDb = Rendavan.Engine.DataBase.Instance.GetUpdate(update);
                        detailitem.InstallDate = new DateTime(updateFromDb.InstallDate).ToString("s");
                        LogUtil.Logger.Info(string.Format("GetUpdateTaskList package installdate: {0}, package id:{1}", updateFromDb.InstallDate, item.PackageID));
                        // Only the first readme entry is considered. A readme ending in .html is
                        // offered only when the environment reports HTML readme support, and any
                        // other ending always passes.
                        IList readmeList = update.GetReadmeFiles();
                        if (readmeList.Count > 0)
                        {


                            FileToDownloadBean readmeBean = (FileToDownloadBean)readmeList[0];
                            if (readmeBean != null)
                            {
                                if (!readmeBean.ServerPath.EndsWith(".html") || EnvironmentManager.Instance.IsReadmeHtmlSupported)
                                {
                                    detailitem.ReadmeUrl = readmeBean.ServerPath;
                                }
                            }
                        }
                        // Severity, reboot type, release date and package type are optional, and
                        // each field is filled only when its source object is present. The
                        // severity type fills both PackageType and PackageSeverity.
                        if (update.Package.Severity != null)
                        {
                            detailitem.PackageType = update.Package.Severity.Type.ToString();
                            detailitem.PackageSeverity = update.Package.Severity.Type.ToString();
                        }
                        if (update.Package.Reboot != null)
                        {
                            detailitem.PackageRebootType = update.Package.Reboot.Type.ToString();
                        }

                        if (update.Package.ReleaseDate != null)
                        {
                            detailitem.PackageReleaseDate = update.Package.ReleaseDate.Date.ToString();
                        }
                        if (update.Package.PackageType != null)
                        {
                            detailitem.Type = update.Package.PackageType.Type.ToString();
                        }
                        long packageSize = (long)update.Package.DownloadSize;
                        detailitem.PackageSize = update.DownloadSize.ToString();
                        itemsList.Add(detailitem);
                        index++;
                    }
                }
                // ArrayList.ToArray with the element type gives a typed PackageItem array, which
                // the cast then exposes.
                return itemsList.ToArray(typeof(PackageItem)) as PackageItem[];
            }
            return null;
        }
        /// <summary>
        /// Parses the stored launch mode as a Trigger enum name. A null or empty value keeps the
        /// ExternalClient default, and so does a name that fails to parse, which is also logged.
        /// </summary>
        public Rendavan.Util.MetricEventFactory.Constants.Trigger GetTrigger()
        {
            Rendavan.Util.MetricEventFactory.Constants.Trigger trigger = Rendavan.Util.MetricEventFactory.Constants.Trigger.ExternalClient;
            string launchMode = UpateTaskListDataBase.Instance.GetLaunchMode();
            if (!string.IsNullOrEmpty(launchMode))
            {
                try
                {
                    // Enum.Parse is case-sensitive here and throws on unknown names. A numeric
                    // string parses to that numeric enum value.
                    trigger = (Rendavan.Util.MetricEventFactory.Constants.Trigger)Enum.Parse(typeof(Rendavan.Util.MetricEventFactory.Constants.Trigger), launchMode);
                }
                catch
                {
                    LogUtil.Logger.Info("Fail to parse " + launchMode + " to trigger");
                }
            }
            return trigger;
        }

        /// <summary>
        /// Runs only when the store says the list needs refreshing. It then starts a fresh check
        /// for available updates and keeps the pending IDs that are still offered, dropping
        /// duplicates. IDs no longer offered are removed from the stored task list. Example: input
        /// [A, B, A, C] with A and C offered gives [A, C] and removes B. If an exception happens
        /// before the refresh completes, the input list is returned unchanged.
        /// </summary>
        private async System.Threading.Tasks.Task<string[]> GetRefreshedPendingUpdateList(string[] tempPendingList)
        {
            string[] pendingList = tempPendingList;
            try
            {
                if (UpateTaskListDataBase.Instance.NeedToRefreshUpdateList())
                {
                    LogUtil.Logger.Info("Refresh pending update list begin!");
                    List<String> arrayPendingList = tempPendingList.ToList();
                    List<String> newPendingList = new List<string>();
                    UpdateInformationRequest updateList = new UpdateInformationRequest();
                    updateList.Language = "en";
                    // The check's own reply goes to IgnoreResponse, and only the UpdateInfo array
                    // of the returned response is used. The request asks for English text.
                    UpdateInformationResponse updateInforRsp = await SystemUpdate_GetAvailableUpdates(updateList, IgnoreResponse, ExecuteType.CheckForUpdates, true, false);

                    List<String> removeList = new List<string>();
                    if (updateInforRsp.UpdateInfo != null && updateInforRsp.UpdateInfo.Length > 0)
                    {
                        foreach (string packageid in arrayPendingList)
                        {
                            bool bFind = false;
                            foreach (UpdateInformation item in updateInforRsp.UpdateInfo)
                            {
                                if (packageid == item.PackageID)
                                {
                                    bFind = true;
                                    break;
                                }
                            }
                            // An ID that appears twice in the input is added only once to the new
                            // list. If it is no longer offered, it is added to the removal list
                            // each time it appears.
                            if (!bFind)
                                removeList.Add(packageid);
                            else if (!newPendingList.Contains(packageid))
                            {
                                newPendingList.Add(packageid);
                            }
                        }
                    }
                    else
                    {
                        // When no updates are offered, every pending ID, duplicates included, is
                        // marked for removal, and the returned list is empty.
                        removeList = arrayPendingList;
                    }
                    if (removeList.Count > 0)
                    {
                        UpateTaskListDataBase.Instance.UpdateUpdateTaskListByRemovelist(removeList.ToArray());
                    }
                    pendingList = newPendingList.ToArray();
                    LogUtil.Logger.Info("Refresh pending update list end!");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception: GetRefreshedPendingUpdateList " + ex.Message);
            }
            return pendingList;
        }
        /// <summary>
        /// Applies directory permissions first, then checks them on the general download folder
        /// under the common application data directory.
        /// </summary>
        public void CheckDirectoryPermission()
        {
            Utilities.DirectoryPermission.SetDirectoryPermission();
            Utilities.DirectoryPermission.CheckDirectoryPermission(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                    @"Evritra\Vantage\AddinData\ZenviDex\GeneralDownload"));
        }

        /// <summary>
        /// Any exception is logged and also sent as a schedule subscription metric, so it never
        /// reaches the caller.
        /// </summary>
        public void CreateScheduleSubscription()
        {
            try
            {
                // Directory permissions are applied only when the schedule app data folder does
                // not exist yet.
                if (!Directory.Exists(ConfigScheduleTaskSubscription.GetAppDataFolder()))
                {
                    Utilities.DirectoryPermission.SetDirectoryPermission();
                }

                // Create Once schedule task first
                if (NeedCreateOnceTask())
                {
                    // The one-off task starts 90 minutes from now when the build number is 21000
                    // or higher, and 5 minutes from now otherwise.
                    if (IsWin11())
                    {
                        CreateOnceTask(DateTime.Now.AddMinutes(90));
                    }
                    else
                    {
                        CreateOnceTask(DateTime.Now.AddMinutes(5));
                    }
                }

                // Without LDM control, the deferral settings and task that LDM created are
                // cleared, including the in-memory DeferralContext, and the regular schedule task
                // is then created. Under LDM the regular task is deleted, and local deferral
                // settings are cleared only when LDM did not create the deferral task. Agents that
                // are null are skipped by the ?. calls.
                if (!EnvironmentManager.Instance.IsControlledByLDM())
                {
                    // Clear Deferral Settings created by LDM
                    if (IsDeferTaskCreatedByLDM() == true)
                    {
                        _DeferUpdatesAgent?.ClearDeferSettings();
                        _ScheduleUpdateAgent?.DeleteDeferTask();
                        DeferralContext.Instance().Clear();
                    }
                    _ScheduleUpdateAgent?.CreateTaskSchedule();
                }
                else
                {
                    // Delete ScheduleTask if controlled by LDM
                    _ScheduleUpdateAgent?.DeleteScheduleTaskForLDM();

                    // Clear Deferral Settings if no LDM Defer
                    if (IsDeferTaskCreatedByLDM() == false)
                    {
                        _DeferUpdatesAgent?.ClearDeferSettings();
                        _ScheduleUpdateAgent?.DeleteDeferTask();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info(string.Format("Exception while handling CreateSchedule exception info:{0}", ex.ToString()));
                SendScheduleSubscriptionMetric(string.Format("Exception while handling CreateSchedule exception info:{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Execute schedule task "CreateOnce"
        /// </summary>
        private static void CreateOnceTask(DateTime startTime)
        {
            // The start time is passed as local time with no offset, formatted with the sortable
            // "s" pattern.
            ConfigScheduleTaskSubscription.Execute(new string[] { "CREATEONCE", startTime.ToString("s") });
        }

        /// <summary>
        /// Creates the pending-update one-off task to start one minute from now, but only when Task
        /// Scheduler has no task at that path. Repeated calls therefore leave an existing task in
        /// place. The TaskService and the looked-up task are both disposed afterwards.
        /// </summary>
        private static void CreatePendingUpdateOnceScheduleTask()
        {
            using (TaskService ts = new TaskService())
            {
                using (var pendingOnceTask = ts.GetTask(ConfigScheduleTaskSubscription.PendingUpdateOnceTaskPath))
                {
                    if (pendingOnceTask == null)
                    {
                        LogUtil.Logger.Info(string.Format("CreatePendingUpdateOnceScheduleTask - Create " + ConfigScheduleTaskSubscription.PendingUpdateOnceTaskPath + " task!"));
                        ConfigScheduleTaskSubscription.Execute(new string[] { "CREATE_PENDING_ONCE", DateTime.Now.AddMinutes(1).ToString("s") });
                    }
                    else
                    {
                        LogUtil.Logger.Info(string.Format("CreatePendingUpdateOnceScheduleTask - " + ConfigScheduleTaskSubscription.PendingUpdateOnceTaskPath + " is exist!"));
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the device is not under LDM, the preload-only folder is absent
        /// and the OnceTaskCreated value is empty. One more condition must also hold: either the
        /// plugin schedule XML exists and its RunOnce task exists but never ran, or the XML does
        /// not exist. When the XML exists and the old task does not qualify, the flag is written so
        /// later calls return false. Any exception gives false.
        /// </summary>
        private bool NeedCreateOnceTask()
        {
            bool bNeedCreateOnceTask = false;

            if (EnvironmentManager.Instance.IsControlledByLDM())
            {
                return false;
            }

            if (Directory.Exists(_FolderOnlyHaveInPreloadOS))
            { // When the folder only exists in a preload OS, no once task is needed.
                return false;
            }

            string strConfigXmlFileInPlugin = _ScheduleUpdateXMLReader.GetUpdateScheduleXMLPluginPath();
            try
            {
                RegistryHelper regHelper = new RegistryHelper();
                // A non-empty OnceTaskCreated value means the one-off task has already been dealt
                // with on this device, which blocks every true result below.
                string strCreatedValue = regHelper.QueryValue(@"HKLM\SOFTWARE\Evritra\SystemUpdateAddin\scheduler", "OnceTaskCreated", false);

                if (File.Exists(strConfigXmlFileInPlugin))
                {
                    // For upgrade and existing device, we will need to create the first once task
                    // when the RegKey is empty and the plugin RunOnce task exists but never ran.
                    if (PluginRunOnceTaskExistsAndNeverRan() && String.IsNullOrEmpty(strCreatedValue))
                    {
                        return true;
                    }

                    // Create RegKey OnceCreatedFlag
                    if (String.IsNullOrEmpty(strCreatedValue))
                    {
                        regHelper.WriteValue(@"HKLM\SOFTWARE\Evritra\SystemUpdateAddin\scheduler", "OnceTaskCreated", "True", false);
                    }
                }
                else if (String.IsNullOrEmpty(strCreatedValue))
                {
                    // Without the plugin XML, an empty flag alone means a one-off task is needed.
                    // The flag is not written on this path.
                    bNeedCreateOnceTask = true;
                }

            }
            // RegHelper use logger, if the logger not init, it will crashed!
            catch
            {
            }

            return bNeedCreateOnceTask;
        }

        /// <summary>
        /// Check whether the plugin RunOnce task exists and never ran, for the upgrading scenario
        /// </summary>
        /// <returns></returns>
        private static bool PluginRunOnceTaskExistsAndNeverRan()
        {
            if (ConfigScheduledTask.ConfigScheduledTask.PluginRunOnceTaskExistsAndNeverRan(@"Evritra\ImController\Plugins\EvritraSystemUpdatePlugin_RENDAVANUpdateTask_Once"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the OS build number is 21000 or higher.
        /// </summary>
        /// <returns></returns>
        private static bool IsWin11()
        {
            bool result = false;
            try
            {
                string buildNumber = RegistryUtilities.ReadSZ(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentBuildNumber");
                int buildNum = int.MaxValue;
                // int.TryParse sets buildNum to 0 when the value is missing or not numeric, so an
                // unreadable build number gives false. A registry read that throws is swallowed
                // and also gives false. Example: "22000" is at least 21000, so the result is true,
                // while "19045" gives false.
                int.TryParse(buildNumber, out buildNum);
                if (buildNum >= 21000)
                {
                    result = true;
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Maps the four recognized client IDs to the matching app name constants. Any other
        /// non-empty ID is returned as it stands, and a null or empty ID returns null.
        /// </summary>
        public string GetAppNameFromClientId(string clientId)
        {
            string appName = null;
            if (!string.IsNullOrEmpty(clientId))
            {
                appName = clientId;
                switch (clientId)
                {
                    case "Commercial":
                        appName = CURRENT_LE_UAP_NAME;
                        break;
                    case "Consumer":
                        appName = CURRENT_UAP_NAME;
                        break;
                    case "Baiying":
                        appName = CURRENT_BAIYING_APP_NAME;
                        break;
                    case CLIENTID_LDM:
                        appName = CURRENT_LDM_APP_NAME;
                        break;
                    default:
                        break;
                }
            }
            return appName;
        }

        /// <summary>
        /// Sets InstallQueued on each update in the download-and-install list whose package ID is
        /// not in the order list. With a null order list every one is queued, and with a null
        /// download list nothing changes. The comparison runs only when the download list is
        /// longer. Example: with 4 downloads and an order of 3, the downloads whose IDs are missing
        /// from the order are queued. Exceptions are logged and swallowed.
        /// </summary>
        private void RefreshUpdateTaskListAfterOrder(Update[] DownloadAndInstallList, Update[] OrderList)
        {
            try
            {
                ArrayList packageIdNeedSetStatusToQueued = new ArrayList();
                if (DownloadAndInstallList != null)
                {
                    if (OrderList != null)
                    {
                        if (DownloadAndInstallList.Length > OrderList.Length)
                        {
                            foreach (Update Items in DownloadAndInstallList)
                            {
                                bool bExist = false;
                                foreach (Update updateitem in OrderList)
                                {
                                    if (Items.Package.Id == updateitem.Package.Id)
                                    {
                                        bExist = true;
                                        break;
                                    }
                                }
                                if (bExist == false)
                                {
                                    packageIdNeedSetStatusToQueued.Add(Items);
                                }
                            }
                        }
                    }
                    else
                    {
                        packageIdNeedSetStatusToQueued.AddRange(DownloadAndInstallList);
                    }
                }
                if (packageIdNeedSetStatusToQueued.Count > 0)
                {
                    foreach (Update item in packageIdNeedSetStatusToQueued.ToArray(typeof(Update)) as Update[])
                    {
                        UpateTaskListDataBase.Instance.ChangeUpdateTaskStatus(item.Package.Id, UpdateTaskStatus.InstallQueued);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception RefreshUpdateTaskListAfterOrder :" + ex.Message);
            }
        }
        /// <summary>
        /// Acts on the control type string. An unrecognized type or a null request returns a
        /// response with no controlreturn. Exceptions are logged together with the request and then
        /// swallowed.
        /// </summary>
        public ControlUpdateResponse SystemUpdate_ControlUpdateProgress(ControlUpdateRequest requestXml)
        {
            ControlUpdateResponse controlUpdateResponse = new ControlUpdateResponse();
            try
            {
                if (null != requestXml)
                {
                    ControlReturn controlReturn = new ControlReturn();
                    bool bSuccess = false;
                    switch (requestXml.control.type)
                    {
                        case "CancelSearch":

                            var taskStage = UpateTaskListDataBase.Instance.GetUpdateTaskStage();
                            // The checking-cancel flag is raised only while a search is actually
                            // running. ConstructSystemUpdateStatusResponse then reports
                            // LastCheckForUpdatesCanceled until the stage returns to NotRunning.
                            if (UpdateTaskStage.SearchTaskStarted.ToString() == taskStage)
                            {
                                IsCancelingWhenChecking = true;
                                LogUtil.Logger.Info("IsCancelingWhenChecking set true!");
                            }

                            PluginController.Instance.Cancel("Search");
                            controlReturn.type = "CancelSearch";
                            // CancelSearch reports Success whatever Cancel returns. It then clears
                            // the session ID and stores a successful check result with no update
                            // info, which later status replies pick up as checkforupdatesresult.
                            controlReturn.Status = Result.Success.ToString();
                            controlUpdateResponse.controlreturn = controlReturn;
                            UpateTaskListDataBase.Instance.SetUpdateTaskSessionId(0);
                            CheckForUpdatesResult checkResult = new CheckForUpdatesResult();
                            checkResult.Status = Convert.ToUInt32(ProgressThread.ResultStatus.Success).ToString();
                            checkResult.UpdateInfo = null;
                            UpateTaskListDataBase.Instance.SetCheckForUpdatesResult(checkResult);
                            break;
                        case "PauseDownload":
                            bSuccess = PluginController.Instance.PauseDownload();
                            controlReturn.type = "PauseDownload";
                            controlReturn.Status = bSuccess ? Result.Success.ToString() : Result.Failure.ToString();
                            controlUpdateResponse.controlreturn = controlReturn;
                            break;
                        case "ResumeDownload":
                            bSuccess = PluginController.Instance.ResumeDownload();
                            controlReturn.type = "ResumeDownload";
                            controlReturn.Status = bSuccess ? Result.Success.ToString() : Result.Failure.ToString();
                            controlUpdateResponse.controlreturn = controlReturn;
                            break;
                        case "CancelDownload":
                            bSuccess = PluginController.Instance.Cancel("Download");
                            controlReturn.type = "CancelDownload";
                            controlReturn.Status = bSuccess ? Result.Success.ToString() : Result.Failure.ToString();
                            controlUpdateResponse.controlreturn = controlReturn;
                            // Only a successful download cancel resets the stage to NotRunning and
                            // clears the per-package status list.
                            if (bSuccess)
                            {
                                UpateTaskListDataBase.Instance.SetUpdateTaskStage(UpdateTaskStage.NotRunning);
                                UpateTaskListDataBase.Instance.ClearUpdateStatusList();
                            }

                            // Blocks the calling thread, polling every 100 ms, until no update
                            // instance is running, so the reply goes out only after the work has
                            // stopped. It keeps waiting for as long as the instance keeps running.
                            while (GetInstanceRunningValue())
                            {
                                Thread.Sleep(100);
                            }
                            break;
                        case "InstallCancel":
                            bSuccess = PluginController.Instance.Cancel("Install");
                            controlReturn.type = "InstallCancel";
                            controlReturn.Status = bSuccess ? Result.Success.ToString() : Result.Failure.ToString();
                            controlUpdateResponse.controlreturn = controlReturn;

                            // Waits the same way for the install to stop, but leaves the stored
                            // stage and status list as they are.
                            while (GetInstanceRunningValue())
                            {
                                Thread.Sleep(100);
                            }

                            break;
                        case "CloseUI":
                            // CloseUI goes through the same Cancel call with its own label, and no
                            // stored state is reset here.
                            bSuccess = PluginController.Instance.Cancel("CloseUI");
                            controlReturn.type = "CloseUI";
                            controlReturn.Status = bSuccess ? Result.Success.ToString() : Result.Failure.ToString();
                            controlUpdateResponse.controlreturn = controlReturn;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info(string.Format("Exception while handling ControlUpdateProgress contract request.\r\n{0}\r\n exception info:{1}", requestXml, ex.ToString()));
            }
            return controlUpdateResponse;
        }
    }
}
