/*
 * Handles the scheduled path of system updates and the settings it depends on. A lock-protected
 * flag makes sure only one update run is active at a time. OnScheduleEvent consumes the pending
 * schedule message, then calls SearchAndDownloadInstallUpdates. That method searches (retrying
 * only for manual checks), drops packages that were installed recently, and picks packages by
 * execute type, using the schedule XML for scheduler runs. It then either hands the ordered list
 * to DownloadAndInstallAction or records an idle, no-update result. Schedule settings are read
 * from and merged into the XML at _UpdateScheduleXmlPath, with a plugin-supplied file as the
 * fallback source. Dock firmware details from the search result are pushed into the dock WMI
 * records.
 */
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using GarneVel.SystemUpdateAddin.Cmd;
using GarneVel.SystemUpdateAddin.Config;
using GarneVel.SystemUpdateAddin.Defer;
using GarneVel.SystemUpdateAddin.ScheduleUpdate;
using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Rendavan.Beans;
using Rendavan.Engine;
using Rendavan.Environment;
using Rendavan.Logic;
using Rendavan.UpdateHistory;
using Rendavan.Util;
using static Rendavan.Util.MetricEventFactory;
using Rendavan.WMI.Dock;
using Telrevex.Util;
using Telrevex.Util.Enum;
using Telrevex.XmlPackageProcessor;


namespace GarneVel.SystemUpdateAddin
{
    public partial class SystemUpdateAgent
    {
        /// <summary>
        /// Serializes the records to text, parses it into an XDocument and writes it to
        /// _SentMetricOfPackage. Any exception in these steps is logged and returns false. A null
        /// serialization becomes empty text, which fails to parse and also returns false.
        /// </summary>
        internal bool SetProblematicPackages(ProblematicPackages problematicPackages)
        {
            var result = true;
            try
            {
                var xml = XDocument.Parse(Serializer.Serialize(problematicPackages) ?? string.Empty);
                xml.Save(_SentMetricOfPackage);
            }
            catch (Exception)
            {
                LogUtil.Logger.Warn("Error saving the file ProblematicUpdates.xml.");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Atomic test-and-set. It returns the previous value and claims the flag when it was free.
        /// A caller that gets false owns the run and must later release it with
        /// Set_IsInstancesRunning(false). If two callers race, the first sees false and sets true;
        /// the second sees true and must not start.
        /// </summary>
        public bool Get_IsInstancesRunning()
        {
            bool runningValue = false;
            lock (thisLock)
            {
                runningValue = _isInstanceRunning;
                if (!_isInstanceRunning)
                {
                    _isInstanceRunning = true;                    
                }
            }
            return runningValue;
        }
        public void Set_IsInstancesRunning(bool val)
        {
             // The status response is reset on every call, before the lock, even when the flag
             // write below is skipped.
             ResetCurrentStatusResponse();

            lock (thisLock)
            {
                // While a delayed restart is running the flag is frozen, so a release with false
                // is ignored until that state clears.
                if (!_isDelayedRestartRunning)
                {
                    _isInstanceRunning = val;
                }
            }
        }

        /// <summary>
        /// Reads the flag under the same lock without claiming it, unlike Get_IsInstancesRunning.
        /// </summary>
        public bool GetInstanceRunningValue()
        {
            lock (thisLock)
            {
                return _isInstanceRunning;
            }
        }

        /// <summary>
        /// Merges the incoming settings into the saved schedule and compares the result with the
        /// saved copy. A compare result of 1 rebuilds the automatic update task. Any nonzero result
        /// counts as a change and causes the merged data to be written. Status is Failure when
        /// neither schedule file exists or any step throws.
        /// </summary>
        public ScheduleResponse SystemUpdate_SetUpdateSchedule(SetScheduleRequest requestXml)
        {
            UpdateScheduleXMLData updateScheduleXMLData = requestXml.ToUpdateScheduleXMLData();
            var response = new ScheduleResponse();
            bool scheduleTimeChanged = false;
            try
            {
                // The existence check accepts either the main file or the plugin file, but the
                // read below always targets _UpdateScheduleXmlPath.
                if (File.Exists((File.Exists(_UpdateScheduleXmlPath)) ? _UpdateScheduleXmlPath : _ScheduleUpdateXMLReader.GetUpdateScheduleXMLPluginPath()))
                {
                    UpdateScheduleXMLData savedXMLData = _ScheduleUpdateXMLReader?.ReadXMLOrDefault(_UpdateScheduleXmlPath);
                    if (savedXMLData == null)
                    {
                        throw new Exception("savedXMLData is null");
                    }

                    // The merge is done on a clone so savedXMLData stays unmodified for the
                    // comparison that follows.
                    UpdateScheduleXMLData mergedXMLData = savedXMLData.Clone();
                    mergedXMLData.Merge(updateScheduleXMLData);
                    var compareResult = mergedXMLData.Compare(savedXMLData);
                    if (compareResult == 1)
                    {
                        var configScheduleTaskSubscription = new ConfigScheduleTaskSubscription();
                        // The task trigger and its on/off state are taken from the merged data,
                        // not from the raw request.
                        configScheduleTaskSubscription.CreateAutoUpdateTaskSchedule(mergedXMLData.ToScheduleTrigger(), mergedXMLData.ScheduleSwitchState == ScheduleSwitch.ON);
                    }
                    response.Status = Result.Success.ToString();
                    scheduleTimeChanged = (compareResult != 0);
                    // The merged data replaces the request data, so the save below writes the
                    // combined settings.
                    updateScheduleXMLData = mergedXMLData;
                }
                else
                {
                    response.Status = Result.Failure.ToString();
                }
            }
            catch (Exception ex)
            {
                // On an exception the status is set to Failure, so nothing is saved.
                LogUtil.Logger.Warn("SystemUpdate_SetUpdateSchedule - Error: " + ex.Message);
                response.Status = Result.Failure.ToString();
            }

            LogUtil.Logger.Info($"SystemUpdate_SetUpdateSchedule - status result: {response.Status}");                   
            
            // Save merged data if success and changed
            if (Result.Success.ToString() == response.Status && scheduleTimeChanged)
            {
                _ScheduleUpdateXMLReader.UpdateXml(updateScheduleXMLData);
            }

            // The response echoes the request's items, not the merged ones.
            response.ScheduleleItem = requestXml.ScheduleleItem;
            return response;
        }

        /// <summary>
        /// Reads the schedule, preferring _UpdateScheduleXmlPath and falling back to the plugin
        /// file. The filter is applied with the path of whichever file was read. When neither file
        /// exists, the response keeps Failure and has no items. CreateScheduleSubscription runs
        /// first on every call.
        /// </summary>
        public ScheduleResponse SystemUpdate_GetUpdateSchedule(ScheduleUpdateFilterType filterType)
        {
            LogUtil.Logger.Info("Get update schedule with filter type: " + filterType.ToString());

            ScheduleResponse response = new ScheduleResponse();
            response.Status = Result.Failure.ToString();
            try
            {
                CreateScheduleSubscription();

                // Here first convert the serialized XML data from the plugin to a C# object
                string updateSchedulePluginFilePath = _ScheduleUpdateXMLReader.GetUpdateScheduleXMLPluginPath();
                if (File.Exists(_UpdateScheduleXmlPath))
                {
                    using (var fs = File.Open(_UpdateScheduleXmlPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // DTDs are ignored, no resolver is set so external references are not
                        // fetched, character checks are off, and whitespace is dropped.
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.DtdProcessing = DtdProcessing.Ignore;
                        settings.XmlResolver = null;
                        settings.CheckCharacters = false;
                        settings.IgnoreWhitespace = true;
                        using (XmlReader r = XmlReader.Create(fs, settings))
                        {
                            // The document is loaded and turned back into text because
                            // Serializer.Deserialize takes a string.
                            SetScheduleRequest schRequest = Serializer.Deserialize<SetScheduleRequest>(XDocument.Load(r).ToString());
                            response.Status = Result.Success.ToString();
                            response.ScheduleleItem = schRequest.ScheduleleItem;
                        }
                    }
                    // Try to apply the filter flag with the specified filter type
                    response.ScheduleleItem.ConfigScheduleUpdateFilter(filterType, _UpdateScheduleXmlPath);
                }
                else if (File.Exists(updateSchedulePluginFilePath))
                {
                    using (var fs = File.Open(updateSchedulePluginFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.DtdProcessing = DtdProcessing.Ignore;
                        settings.XmlResolver = null;
                        settings.CheckCharacters = false;
                        settings.IgnoreWhitespace = true;
                        using (XmlReader r = XmlReader.Create(fs, settings))
                        {
                            SetScheduleRequest schRequest = Serializer.Deserialize<SetScheduleRequest>(XDocument.Load(r).ToString());
                            response.Status = Result.Success.ToString();
                            response.ScheduleleItem = schRequest.ScheduleleItem;
                        }
                    }
                    // Try to apply the filter flag with the specified filter type
                    response.ScheduleleItem.ConfigScheduleUpdateFilter(filterType, updateSchedulePluginFilePath);
                }                
            }            
            catch (Exception e)
            {
                // Exceptions are logged at Info and leave whatever status was set before they
                // occurred.
                LogUtil.Logger.Info(string.Format("Exception while handling GetUpdateSchedule contract request.\r\n{0}\r\n exception info:{1}", string.Empty, e.ToString()));
            }            
            return response;
        }
        
        private void IgnoreResponse(Evritra.VantageService.Utilities.Contract.Response response)
        {

        }

        /// <summary>
        /// Returns true if any of three policy conditions holds. Those are: RunOnceDisabled is set
        /// (an unset value counts as false), monthly update is enabled, or an auto-update trigger
        /// time is configured (any value other than DateTime.MinValue).
        /// </summary>
        public static bool IsRunOnceTaskDisabled()
        {
            bool disable = false;
            var adUtil = new ADPolicyAgentWrapper(new RegistryHelper());
            if (ADPolicyAgent.RunOnceDisabled.GetValueOrDefault() || adUtil.MonthlyUpdateEnabled || adUtil.AutoUpdateTriggerTime != DateTime.MinValue)
            {
                disable = true;
            }
            return disable;
        }

       
        /// <summary>
        /// Runs the system update for a schedule event.
        /// </summary>
        /// <param name="scheduleEventName">Name of the schedule event that triggered the run.</param>
        public async Task OnScheduleEvent(string scheduleEventName)
        {
            // The pending schedule message is consumed before the update run starts. The finally
            // block releases the running flag even if the run throws. OnScheduleEventFinished also
            // releases it, and a second release with false does no harm.
            try
            {
                LogUtil.Logger.Debug("_ScheduleEvent OnMessage in SU, before peek message:_UpdateScheduleXmlPath=" + _UpdateScheduleXmlPath + ",_SubscriptionName=" + _ScheduleUpdateAgent.SubscriptionName);
                // The peek callback deletes the record it was handed, under this agent's
                // subscription name, and logs its IDs; msg may be null, hence the null-conditional
                // reads.
                EventHubH.Instance.PeekMessage<ScheduleSubscriptionMessageRecord>(msg =>
                {
                    LogUtil.Logger.Debug("_ScheduleEvent OnMessage in SU, in peek message:_UpdateScheduleXmlPath=" + _UpdateScheduleXmlPath + ",_SubscriptionName=" + _ScheduleUpdateAgent.SubscriptionName + ",time=" + DateTime.Now.ToString());
                    EventHubH.Instance.DeleteMessage<ScheduleSubscriptionMessageRecord>(msg);
                    LogUtil.Logger.Debug($"Starting: OnMessage:eventArgs._Guid.ToString()={msg?.EventArgsID}, ScheduleTask={msg?.ScheduleTask}");
                },_ScheduleUpdateAgent.SubscriptionName);
                // Runs as Scheduler with no dock ID. Deferral is allowed only for the weekly or
                // defer task with deferral enabled. Options are null when cancellation is not
                // supported.
                await SearchAndDownloadInstallUpdates(ExecuteType.Scheduler, null, IsDeferSupported(scheduleEventName), GetScheduleUpdateOptions()).ConfigureAwait(false);
                // Cleanup happens before ConfirmScheduleTaskLoaded, so the flag, keep-alive timer
                // and status manager are reset even if that confirmation fails.
                OnScheduleEventFinished();
                LogUtil.Logger.Debug("SystemUpdateAgent call ConfirmScheduleTaskLoaded before");
                _ScheduleUpdateAgent.ConfirmScheduleTaskLoaded();
                LogUtil.Logger.Debug("SystemUpdateAgent call ConfirmScheduleTaskLoaded after");
                LogUtil.Logger.Debug($"{nameof(SystemUpdateAgent)}.{MethodBase.GetCurrentMethod().Name} end {Thread.CurrentThread.Name}");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"{nameof(SystemUpdateAgent)}.{MethodBase.GetCurrentMethod().Name} exception: {ex}");
            }
            finally
            {
                Set_IsInstancesRunning(false);
            }           
        }

        /// <summary>
        /// Method that cleans up after main schedule based run
        /// </summary>
        private void OnScheduleEventFinished()
        {
            // Set running instance to false
            Set_IsInstancesRunning(false);

            // Cancel any running keep alive timer
            CancelKeepAlive();

            // Tells the status manager the scheduled run has stopped, after the keep-alive timer
            // is cancelled.
            ScheduleUpdateStatusManager.Instance.OnScheduleUpdateStop();

            // The add-in is unloaded last, after the running flag and keep-alive are cleared.
            UnloadAddin(false);
        }

        public bool IsDeferTaskCreatedByLDM()
        {
            // True whenever the deferral context currently holds data.
            return DeferralContext.Instance().Data != null;
        }

        public bool IsDeferTaskExist()
        {
            // Delegates entirely to the schedule update agent.
            return _ScheduleUpdateAgent.IsDeferTaskExist();
        }

        private bool IsDeferSupported(string scheduleEventName)
        {
            // Only these two task names can trigger a deferrable run.
            var deferUpdateScheduleEvent = new List<string>() { ConfigScheduleTaskSubscription.WeeklyTaskName, ConfigScheduleTaskSubscription.DeferTaskName };
            // A null _DeferUpdatesAgent makes the left side null, which is not equal to true, so
            // deferral is off. An enabled agent with any other event name also returns false.
            return _DeferUpdatesAgent?.DeferUpdateEnabled == true && deferUpdateScheduleEvent.ContainsInvariant(scheduleEventName);
        }

        public Action<SystemUpdateOptions>[] GetScheduleUpdateOptions()
        {
            bool isAsyncRegisteredClient = false;
            // The current version is stored in EnvironmentManager before the cancel-support check
            // below is read.
            var uapVersion = GetCurrentVantageVersion(ref isAsyncRegisteredClient);
            EnvironmentManager.CurrentUapVersion = uapVersion;
            if (EnvironmentManager.Instance.IsAutoUdpateCancelSupported)
            {
                return new Action<SystemUpdateOptions>[]
                {
                    SystemUpdateOptions.WithCancelScheduledDownloadAndInstallHandler(() => ScheduleUpdateStatusManager.Instance.OnDownloadAndInstallCancelled())
                };
            }
            // A null return means no options, so the scheduled download and install gets no cancel
            // handler.
            return null;
        }

        /// <summary>
        /// Main subscription event method. Search, donwload and install updates will be called either when subscription is 
        /// triggered or maunal update operations. The execute type is used to differenciate between these different run types.
        /// SystemUpdateOptions: Options that will configure the behaviors of the algorithm concerning retry, priority, etc
        /// autoUpdateRequest: the filter that guides what to download.
        /// </summary>
        public async Task SearchAndDownloadInstallUpdates(ExecuteType executeType, string DockId = null, bool supportDefer = false, Action<SystemUpdateOptions>[] systemUpdateOptions = null, AutoUpdateRequest autoUpdateRequest = null, string clientId = null, bool supportLater = false, TriggerType triggerType = TriggerType.Unknown, bool autoClose = true, bool downloadBeforeConfirm = false)
        {
            LogUtil.Logger.Info("start to search and install updates");
            // Only a manual check retries when the search returns null or no UpdateInfo; every
            // other execute type stops after one attempt. For example, with RETRY_MAX_TIMES of 3 a
            // manual check searches at most three times. It sleeps DEFAULT_RETRY_INTERVAL after
            // each failed attempt, including the last.
            uint count = 0;
            UpdateInformationResponse result = null;
            while (count < Defines.RETRY_MAX_TIMES)
            {
                // The client ID travels to the search as an option; autoUpdateRequest is passed
                // unchanged.
                result = await SearchUpdates(executeType, SystemUpdateOptions.WithClientId(clientId), autoUpdateRequest);
                if (result == null || result.UpdateInfo == null)
                {
                    LogUtil.Logger.Info("result is null or no updates, so need to try it again");
                    if (executeType != ExecuteType.MaualCheckForUpdate)
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
                count++;
                await SheepEngine.TimeSleep(Defines.DEFAULT_RETRY_INTERVAL);
            }

            //if needed, handle dock WMI
            if ((string.IsNullOrEmpty(DockId) == false))
            {
                HandleDockWMI(result, DockId);
            }

            if (result != null)
            {
                bool hasupdate = false;
                // Recently installed firmware packages are removed before selection, so they can
                // never be chosen below.
                RemoveInstalledLastTimePackage(result, UpdateHistoryRecorder.Instance.GetList());
                if (result.UpdateInfo != null)
                {
                    // The metric is sent only when the status string equals the SUCCESS value
                    // formatted as a decimal number.
                    if (result.Status.Equals(Rendavan.Logic.ProgressThread.ResultStatus.SUCCESS.ToString("d")))
                    {
                        SetMetricForService("LSU");
                    }

                    // Manual checks take every package, scheduler runs filter by the saved
                    // schedule, and user runs take only requested packages. Any other execute type
                    // selects nothing and ends up reported as NO_UPDATES.
                    ArrayList criticalUpdates = new ArrayList();
                    foreach (UpdateInformation information in result.UpdateInfo)
                    {
                        if (executeType == ExecuteType.MaualCheckForUpdate)
                        {
                            criticalUpdates.Add(information.PackageID);
                        }
                        else if (executeType == ExecuteType.Scheduler)
                        {
                            string packageType = SchedulePackageType.Critical.ToString();
                            string RecommendedAutoUpdates = RecommendedSwitch.ON.ToString();
                            var packageTypeFilters = new Dictionary<string, PackageTypeSwitch>();
                            // The schedule file is re-read for every package. The first-time flag
                            // here comes from the AutomaticUpdate task name, while
                            // DownloadAndInstallByParam takes it from UpateTaskListDataBase.
                            if (IsNeedSchedulerAndGetSchedulerInfo(ref packageType, ref RecommendedAutoUpdates, packageTypeFilters, ConfigScheduleTaskSubscription.TaskNameEnum.AutomaticUpdate.IsFirstTimeScheduler()))
                            {
                                CheckPackageTypeListForAutoUpdate(packageType, RecommendedAutoUpdates, packageTypeFilters, criticalUpdates, information);
                            }
                        }
                        else if ((executeType == ExecuteType.User) && (information.IsRequestedPackage(autoUpdateRequest)))
                        {
                            criticalUpdates.Add(information.PackageID);
                        }
                    }

                    if (criticalUpdates.Count > 0)
                    {
                        // Ordering may return null or an empty array. Then hasupdate stays false
                        // and the original status is published unchanged, not rewritten to
                        // NO_UPDATES.
                        String[] packages = OrderBeforeSchedulerDownloadAndInstall(criticalUpdates, executeType);
                        if (packages != null && packages.Length > 0)
                        {
                            hasupdate = true;
                            LogUtil.Logger.Info("start to download and install updates");
                            // The third argument is true only for scheduler runs.
                            await DownloadAndInstallAction(packages, supportDefer, executeType == ExecuteType.Scheduler, systemUpdateOptions, supportLater, triggerType, autoClose, downloadBeforeConfirm);
                        }
                    }
                    else
                    {
                        //Found those update packages need download and install failed, set to searching no updates again.
                        result.Status = Convert.ToUInt32(Rendavan.Logic.ProgressThread.ResultStatus.NO_UPDATES).ToString();
                        result.UpdateInfo = null;
                    }
                }

                // Reached whenever nothing was handed to download, including when UpdateInfo was
                // null. The result is published and the stage set to idle, unless the system is
                // suspending.
                if (!hasupdate)
                {
                    if (!EnvironmentManager.Instance.IsSystemSuspend)
                    {
                        //No updates avaiable, set to searching no updates result and status.
                        CheckForUpdatesResult checkForUpdatesResult = new CheckForUpdatesResult();
                        checkForUpdatesResult.Status = result.Status;
                        checkForUpdatesResult.UpdateInfo = result.UpdateInfo;
                        UpateTaskListDataBase.Instance.SetCheckForUpdatesResult(checkForUpdatesResult);
                        UpateTaskListDataBase.Instance.SetUpdateTaskStage(UpdateTaskStage.idle);
                    }
                    else
                    {
                        LogUtil.Logger.Info("no need to change the status to idle because system is suspending");
                    }
                }
            }
            LogUtil.Logger.Info("end to download and install updates");
        }      

        /// <summary>
        /// Runs the same selection as SearchAndDownloadInstallUpdates on a result the caller
        /// already has. There is no retry, no removal of recently installed packages, no dock
        /// handling and no metric. result must not be null because it is dereferenced at once. An
        /// empty UpdateInfo skips selection but still publishes the result and sets idle.
        /// </summary>
        public async Task DownloadAndInstallByParam(ExecuteType executeType, bool supportDefer, UpdateInformationResponse result, Action<SystemUpdateOptions>[] systemUpdateOptions = null, AutoUpdateRequest autoUpdateRequest = null, bool supportLater = false, bool autoClose = true, bool downloadBeforeConfirm = false)
        {
            bool hasupdate = false;
            {
                if (result.UpdateInfo != null && result.UpdateInfo.Length > 0)
                {
                    ArrayList criticalUpdates = new ArrayList();

                    foreach (UpdateInformation information in result.UpdateInfo)
                    {
                        if (executeType == ExecuteType.MaualCheckForUpdate)
                        {
                            criticalUpdates.Add(information.PackageID);
                        }
                        else if (executeType == ExecuteType.Scheduler)
                        {
                            string packageType = SchedulePackageType.Critical.ToString();
                            string RecommendedAutoUpdates = RecommendedSwitch.ON.ToString();
                            var packageTypeFilters = new Dictionary<string, PackageTypeSwitch>();
                            // The first-time flag comes from the task list database here, not from
                            // the AutomaticUpdate task name.
                            if (IsNeedSchedulerAndGetSchedulerInfo(ref packageType, ref RecommendedAutoUpdates, packageTypeFilters, UpateTaskListDataBase.Instance.IsFirstTimeScheduler()))
                            {
                                CheckPackageTypeListForAutoUpdate(packageType, RecommendedAutoUpdates, packageTypeFilters, criticalUpdates, information);
                            }
                        }
                        else if ((executeType == ExecuteType.User) && (information.IsRequestedPackage(autoUpdateRequest)))
                        {
                            criticalUpdates.Add(information.PackageID);
                        }
                    }

                    if (criticalUpdates.Count > 0)
                    {
                        String[] packages = OrderBeforeSchedulerDownloadAndInstall(criticalUpdates, executeType);
                        if (packages != null && packages.Length > 0)
                        {
                            hasupdate = true;
                            LogUtil.Logger.Info("start to download and install updates");
                            // Unlike the search path, the third argument is true only for manual
                            // checks, and the trigger type is always Unknown.
                            await DownloadAndInstallAction(packages, supportDefer, executeType == ExecuteType.MaualCheckForUpdate, systemUpdateOptions, supportLater, TriggerType.Unknown, autoClose, downloadBeforeConfirm);
                        }
                    }
                    else
                    {
                        //Found those update packages need download and install failed, set to searching no updates again.
                        result.Status = Convert.ToUInt32(Rendavan.Logic.ProgressThread.ResultStatus.NO_UPDATES).ToString();
                        // Clearing the list makes the published result report NO_UPDATES with no
                        // packages.
                        result.UpdateInfo = null;
                    }
                }
            }

            if (!hasupdate)
            {
                if (!EnvironmentManager.Instance.IsSystemSuspend)
                {
                    //No updates avaiable, set to searching no updates result and status.
                    CheckForUpdatesResult checkForUpdatesResult = new CheckForUpdatesResult();
                    checkForUpdatesResult.Status = result.Status;
                    checkForUpdatesResult.UpdateInfo = result.UpdateInfo;
                    UpateTaskListDataBase.Instance.SetCheckForUpdatesResult(checkForUpdatesResult);
                    UpateTaskListDataBase.Instance.SetUpdateTaskStage(UpdateTaskStage.idle);
                }
                else
                {
                    LogUtil.Logger.Info("no need to change the status to idle because system is suspending");
                }
            }
            LogUtil.Logger.Info("end to download and install updates");
        }

        /// <summary>
        /// Looks up the first DockFirmware entry's ID and version. A dock manager record is saved
        /// only when an update is available and such an entry exists. The device and WMI updates
        /// below run in every case, with an empty version when no dock package was found.
        /// Exceptions are logged at Info and not rethrown.
        /// </summary>
        public void HandleDockWMI(UpdateInformationResponse availableUpdates, string DockId)
        {
            try
            {
                string dockpackageid = GetDockFirmwarePackageID(availableUpdates);
                string dockpackageversion = GetDockFirmwarePackageVersion(availableUpdates);
                // Availability is judged from the first entry only, whatever its package type.
                if (!IsUpdateAvailable(availableUpdates))
                {
                    LogUtil.Logger.Info("No updates available for Dock.");
                }
                else
                {
                    LogUtil.Logger.Info(string.Format("dockpackageid={0}", dockpackageid));
                    if (string.IsNullOrEmpty(dockpackageid) == false)
                    {
                        var manager = new DockManager();
                        // The dock ID falls back to the MAC address when the serial number is
                        // empty.
                        manager.DockId = string.IsNullOrEmpty(USBDevInfo.Instance.SerialNumber) ? USBDevInfo.Instance.MACAddress : USBDevInfo.Instance.SerialNumber;
                        manager.MachineType = USBDevInfo.Instance.MachineType;
                        manager.MACAddress = USBDevInfo.Instance.MACAddress;
                        manager.SerialNumber = USBDevInfo.Instance.SerialNumber;
                        manager.OldVersion = USBDevInfo.Instance.FWVersion;
                        manager.NewVersion = dockpackageversion;
                        manager.ErrorCode = string.Empty;
                        manager.FWUpdateDate = string.Empty;
                        manager.UpdateStatus = string.Empty;
                        var data = new DockPackgeInfo();
                        data.dockManager = manager;
                        data.packageID = dockpackageid;
                        DockManagerWMIHelper.Instance.InitializeData(data);
                        DockManagerWMIHelper.Instance.Save();
                    }
                }
                DockDevice dockDevice = DockDevice.GetInstance();
                if (dockDevice != null)
                {
                    dockDevice.AvailableFWVersion = dockpackageversion;
                }

                DockWMIManager.Instance.UpdateDockDeviceWMIInfoByDockId(DockId, dockpackageversion);
                // The flag argument is true exactly when no dock firmware version was found.
                DockWMIManager.Instance.UpdateDockInfoWMIInfoByDockId(DockId, null, string.IsNullOrEmpty(dockpackageversion) ? true : false, dockpackageversion);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("HandleDockWMI exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Needs at least one entry, and the first entry must have both an ID and a severity. For
        /// example, a first entry with an ID but an empty severity gives false, even if later
        /// entries are complete.
        /// </summary>
        private static bool IsUpdateAvailable(UpdateInformationResponse availableUpdates)
        {
            if (availableUpdates != null)
            {
                if (availableUpdates?.UpdateInfo?.Count() > 0)
                {
                    if (availableUpdates?.UpdateInfo?[0]?.PackageID.IsNullOrEmpty() == false && availableUpdates?.UpdateInfo?[0]?.PackageSeverity.IsNullOrEmpty() == false)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the ID of the first entry whose type string equals the DockFirmware name, or an
        /// empty string when there is none or the input is null.
        /// </summary>
        private static string GetDockFirmwarePackageID(UpdateInformationResponse availableUpdates)
        {
            string result = string.Empty;
            if (availableUpdates != null)
            {
                if (availableUpdates.UpdateInfo != null)
                {
                    foreach (UpdateInformation updateInformation in availableUpdates.UpdateInfo)
                    {
                        if (updateInformation.PackageType == PackageType.DockFirmware.ToString())
                        {
                            result = updateInformation.PackageID;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same first-match rule as GetDockFirmwarePackageID, so the ID and version come
        /// from the same entry.
        /// </summary>
        private static string GetDockFirmwarePackageVersion(UpdateInformationResponse availableUpdates)
        {
            string result = string.Empty;
            if (availableUpdates != null)
            {
                if (availableUpdates.UpdateInfo != null)
                {
                    foreach (UpdateInformation updateInformation in availableUpdates.UpdateInfo)
                    {
                        if (updateInformation.PackageType == PackageType.DockFirmware.ToString())
                        {
                            result = updateInformation.PackageVersion;
                            break;
                        }
                    }
                }
            }
            return result;
        }

               
        /// <summary>
        /// Fills the ref values and filter dictionary from the schedule file and returns whether
        /// the scheduler should act. A missing file returns false, even on a first-time run. The
        /// ref values change only when their item is present, so callers' defaults survive
        /// otherwise. An exception returns false but may leave some values already overwritten.
        /// </summary>
        public bool IsNeedSchedulerAndGetSchedulerInfo(ref string packagetype, ref string RecommendedAutoUpdates, Dictionary<string, PackageTypeSwitch> packageTypeFilters, bool isFirstTimeScheduler)
        {
            bool isScheduler = false;
            try
            {
                if (File.Exists(_UpdateScheduleXmlPath))
                {
                    // An absent SchedulerAbility item counts as ON.
                    string schedulerAbility = ScheduleSwitch.ON.ToString();
                    var schRequest = Serializer.Deserialize<SetScheduleRequest>(XElement.Load(_UpdateScheduleXmlPath).ToString());
                    foreach (var item in schRequest.ScheduleleItem)
                    {
                        switch (item.name)
                        {
                            case "PackageType":
                                packagetype = item.value;
                                break;
                            case "SchedulerAbility":
                                schedulerAbility = item.value;
                                break;
                            case "RecommendedAutoUpdates":
                                RecommendedAutoUpdates = item.value;
                                break;
                            case "DriversAndOtherAutoUpdates":
                                // Add throws if the file has a duplicate item, which lands in the
                                // catch and returns false. "ON" means active and on,
                                // "OnAndInactive" means inactive and on, and any other value
                                // without "Inactive" means active and off.
                                packageTypeFilters.Add("DriversAndOther", new PackageTypeSwitch() { IsSwitchActive = !item.value.Contains("Inactive"), IsSwitchOn = item.value == "ON" || item.value == "OnAndInactive" });
                                break;
                            case "BIOSAndFirmwareAutoUpdates":
                                packageTypeFilters.Add("BIOSAndFirmware", new PackageTypeSwitch() { IsSwitchActive = !item.value.Contains("Inactive"), IsSwitchOn = item.value == "ON" || item.value == "OnAndInactive" });
                                break;
                        }
                    }

                    // The comparison is case-insensitive on the stored value, so "on" matches. A
                    // first-time scheduler run returns true even when the ability is off.
                    isScheduler = (schedulerAbility.ToString().ToUpper() == ScheduleSwitch.ON.ToString() || isFirstTimeScheduler);

                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("IsNeedSchedulerAndGetSchedulerInfo exception: " + e.ToString());
            }
            return isScheduler;
        }

        /// <summary>
        /// Remove packages installed in recently. This behaviour exists due to the detection method
        /// not able to detect differences in the newest version
        /// </summary>
        public void RemoveInstalledLastTimePackage(UpdateInformationResponse result, Dictionary<string, DetailedUpdateHistory> history)
        {
            // Only firmware-related reboot types are considered. A package is dropped when history
            // shows it installed or dependent-success, with the same Crc, within the last 30 days.
            if (result != null && result.UpdateInfo != null)
            {

                // Removals go to a list copy so the array being looped over is not changed during
                // the loop.
                List<UpdateInformation> updates = result.UpdateInfo.ToList();
                foreach (UpdateInformation item in result.UpdateInfo)
                {
                    if (!item.PackageRebootType.Equals(RebootType.REBOOT_FIRMWARE_THEN_REBOOT_OS_1_2.ToString()) &&
                    !item.PackageRebootType.Equals(RebootType.REBOOT_FIRMWARE_1_1.ToString()) &&
                    !item.PackageRebootType.Equals(RebootType.REBOOT_UNMANAGED_1_3.ToString()))
                    {
                        continue;
                    }

                    if (history.ContainsKey(item.PackageID))
                    {
                        DetailedUpdateHistory dHistory = history[item.PackageID];

                        if (dHistory.Status.Equals(UpdateHistoryRecorder.ParseStatus(UpdateStatus.UPDATE_INSTALL))
                            || dHistory.Status.Equals(UpdateHistoryRecorder.ParseStatus(UpdateStatus.UPDATE_DEPENDENT_SUCCESS)))
                        {
                            if (String.IsNullOrEmpty(item.Crc))
                            {
                                // A missing Crc is filled in on the item itself from
                                // PackageDescPath, so the change persists in the result.
                                item.Crc = CrcGenerator.GetSHA256Hash(item.PackageDescPath);
                            }
                            if (dHistory.Crc.Equals(item.Crc))
                            {
                                // InstallDate is read as ticks. Days truncates, so 30 days and 23
                                // hours still counts as within 30 and the package is removed,
                                // while 31 days keeps it.
                                DateTime date = new DateTime(dHistory.InstallDate);
                                if ((DateTime.Now - date).Days <= 30)
                                {

                                    NewMetricCollection.Exception(new NotMatchWithLastTimeExceptionTaskParams()
                                    {
                                        ExceptionType = "ScheduledIgnore",
                                        PackageID = dHistory.Id,
                                        PreviousVersion = dHistory.Version,
                                    });
                                    LogUtil.Logger.Info($"{item.PackageID} is removed from avaiable update list because it's installed last time.");
                                    updates.Remove(item);
                                }
                            }
                        }
                    }
                }
                // The array is always replaced, even when nothing was removed.
                result.UpdateInfo = updates.ToArray();
            }
        }
    }
}
