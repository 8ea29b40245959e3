/*
 * Keeps one weekly Task Scheduler task, stored under a fixed folder and name, in step with an XML
 * schedule file. CreateTaskSchedule runs under a lock shared by every instance in the process. It
 * either refreshes the existing task from the file, or reads and deletes the file, builds a new
 * weekly trigger, creates the task and writes a fresh file. A default trigger goes on the next
 * weekday, at a random hour from 9 to 17, at the existing task's next run time, or at an hour
 * moved by the active-hours result. Subclasses choose when to recreate the task and which policy
 * path to follow, and the static Create picks the subclass.
 */
using System;
using System.Linq;
using Common.telrevex_util;
using GarneVel.SystemUpdateAddin.PayloadTypes;
using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Microsoft.Win32.TaskScheduler;
using TaskScheduler;
using Telrevex.Util;
using Rendavan.Environment;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    /// <summary>
    /// Base class of ScheduleUpdateCommercialAgent and ScheduleUpdateConsumerAgent
    /// </summary>
    public abstract class ScheduleUpdateBaseAgent
    {
        /// <summary>
        /// Task name used for the scheduler lookups and for matching event subscriptions in
        /// ScheduleEventRegisted.
        /// </summary>
        public const string ScheduleWeeklyTaskName = "ZenviDex_WeeklyTask";
        /// <summary>
        /// Scheduler folder passed with every task name to IsExists.
        /// </summary>
        public const string ScheduleTaskPath = "\\Evritra\\Vantage\\Schedule";
        protected readonly ITool_ScheduleWrapper _Tool_Schedule;
        protected readonly IFileWrapper _File;
        protected readonly IScheduleUpdateXMLReader _ScheduleUpdateXMLReader;
        protected readonly IConfigScheduleTaskSubscription _ConfigScheduleTaskSubscription;
        protected readonly IScheduleUpdateActiveHours _ScheduleUpdateActiveHours;
        /// <summary>
        /// Static, so every agent instance in the process waits on the same lock while creating the
        /// schedule task.
        /// </summary>
        private static object CreateTaskScheduleLock = new object();

        /// <summary>
        /// ScheduleTask full path.
        /// </summary>
        public static string ScheduleTaskFullPath
        {
            get
            {
                // Gives "\Evritra\Vantage\Schedule\ZenviDex_WeeklyTask".
                return $"{ScheduleTaskPath}\\{ScheduleWeeklyTaskName}";
            }
        }
        /// <summary>
        /// Only stores the dependencies; nothing is checked for null here, so a missing one fails
        /// at first use.
        /// </summary>
        public ScheduleUpdateBaseAgent(ITool_ScheduleWrapper tool_Schedule, IFileWrapper file, IScheduleUpdateXMLReader scheduleUpdateXMLReader, IConfigScheduleTaskSubscription configScheduleTaskSubscription, IScheduleUpdateActiveHours scheduleUpdateActiveHours)
        {
            this._Tool_Schedule = tool_Schedule;
            this._File = file;
            this._ScheduleUpdateXMLReader = scheduleUpdateXMLReader;
            this._ConfigScheduleTaskSubscription = configScheduleTaskSubscription;
            this._ScheduleUpdateActiveHours = scheduleUpdateActiveHours;
        }
        /// <summary>
        /// The schedule event the weekly task raises.
        /// </summary>
        public string SubscriptionName => ScheduleWeeklyTaskName;

        /// <summary>
        /// After a scheduled run: registers the weekly schedule again if it is no longer registered.
        /// </summary>
        public void ConfirmScheduleTaskLoaded()
        {
            // Checks event subscriptions rather than the scheduler. A task that still exists but
            // has no matching subscription still goes through CreateTaskSchedule, which then only
            // refreshes it unless NeedRecreate asks for a rebuild.
            if (!ScheduleEventRegisted())
            {
                CreateTaskSchedule();
            }
        }

        /// <summary>
        /// CreateTaskSchedule reads IsMonthOrDayPolicyWasRunned and IsAutoUpdateScheduleDayOfWeek
        /// from the returned wrapper to decide on a second rebuild.
        /// </summary>
        protected abstract AutoUpdateScheduleDayOfWeekWrapper AutoUpdateScheduleDayOfWeekTask();

        protected virtual ScheduleTrigger GetSchedulerTriggerTime(string triggerTime = null, UpdateScheduleXMLData savedXmlData = null, bool recordActiveHour = false)
        {
            ScheduleTrigger scheduleTrigger = null;
            // Saved time and day are reused only when both are present; a file with just one of
            // them falls back to the default trigger.
            if (savedXmlData != null && savedXmlData.UTCTimeToCheck != null && savedXmlData.DayOfWeekState != null)
            {
                scheduleTrigger = ScheduleTrigger.CreateWeeklyTrigger(savedXmlData.UTCTimeToCheck, "00:00:00", savedXmlData.DayOfWeekState.Value, null, null);
            }
            else
            {
                DayOfWeek dayOfWeek;
                DateTime startTimeDate;
                DefaultGetSchedulerTriggerTime(out dayOfWeek, out startTimeDate);

                // Format "s" yields a value such as "2000-01-01T14:23:05", and the single weekday
                // becomes a DaysOfWeek flag.
                scheduleTrigger = ScheduleTrigger.CreateWeeklyTrigger(startTimeDate.ToString("s"), "00:00:00", dayOfWeek.ToDaysOfWeek(), null, null);
                // Active hours are recorded only when a default time was generated, not when saved
                // XML values were reused.
                if (recordActiveHour)
                {
                    RecordActiveHours();
                }
            }
            return scheduleTrigger;
        }

        private void RecordActiveHours()
        {
            try
            {
                var activeHourResult = _ScheduleUpdateActiveHours.GetActiveHourSetting();
                // Both stay -1 when the lookup reports failure, so the record then reads
                // "Start:-1;End:-1".
                int start = -1;
                int end = -1;
                if (activeHourResult.Success)
                {
                    start = activeHourResult.ActiveHourStart;
                    end = activeHourResult.ActiveHourEnd;
                }

                string recordedValue = $"Start:{start};End:{end}";
                SessionRecord.SetRecord("ActiveHours", recordedValue, new FileWrapper(),
                    new Wrappers.XDocumentWrapper());
                LogUtil.Logger.Info("Active hours recorded: " + recordedValue);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so that a recording failure never stops trigger
                // creation.
                LogUtil.Logger.Error("Record active hours exception: " + ex.Message);
            }
        }

        protected virtual ScheduleTrigger GetSchedulerTriggerTimeForAutoUpdateScheduleDayOfWeek(AutoUpdateScheduleDayOfWeekWrapper autoUpdateScheduleDayOfWeek)
        {
            DateTime startTimeDate = autoUpdateScheduleDayOfWeek.AutoUpdateTriggerTime;
            // DateTime.MinValue marks an unset time; a fresh one is then built with a random hour
            // from 9 to 17 (upper bound exclusive), taking the current minute and second.
            if (startTimeDate == DateTime.MinValue)
            {
                Random random = new Random();
                DateTime dateTimeNow = DateTime.Now;
                startTimeDate = new DateTime(2000, 1, 1, random.Next(9, 18), dateTimeNow.Minute, dateTimeNow.Second);
            }

            // Unlike the default path, the day comes straight from the wrapper and is not shifted
            // past weekends.
            DaysOfWeek daysOfWeek = autoUpdateScheduleDayOfWeek.DayOfWeek.ToDaysOfWeek();
            return ScheduleTrigger.CreateWeeklyTrigger(startTimeDate.ToString("s"), "00:00:00", daysOfWeek, null, null);
        }

        /// <summary>
        /// The first argument is the source of the switch states and the second is mutated to
        /// receive them. When either is null nothing is copied and the task counts as enabled.
        /// </summary>
        protected virtual bool IsTaskEnabled(UpdateScheduleXMLData oldXMLData, UpdateScheduleXMLData xmlData)
        {
            bool isTaskEnabled = true;
            if (xmlData != null && oldXMLData != null)
            {
                xmlData.ScheduleSwitchState = oldXMLData.ScheduleSwitchState;
                // A schedule switched off also forces the recommended switch off; otherwise the
                // source's recommended state is carried over.
                if (xmlData.ScheduleSwitchState == ScheduleSwitch.OFF)
                {
                    xmlData.RecommendedSwitchState = RecommendedSwitch.OFF;
                }
                else
                {
                    xmlData.RecommendedSwitchState = oldXMLData.RecommendedSwitchState;
                }
                // Enabled exactly when the copied schedule switch is ON.
                isTaskEnabled = xmlData.ScheduleSwitchState == ScheduleSwitch.ON;

                ConfigPackageTypeSwitch(oldXMLData, xmlData, isTaskEnabled);
            }

            return isTaskEnabled;
        }

        /// <summary>
        /// Virtual hook used by DefaultGetSchedulerTriggerTime to decide whether the generated hour
        /// must move.
        /// </summary>
        protected virtual ScheduleUpdateActiveHoursResult GetScheduleUpdateActiveHours()
        {
            return _ScheduleUpdateActiveHours.GetChangeSchedulerTime();
        }

        /// <summary>
        /// Returns true on the first subscription named "ScheduleEvent" whose argument JSON
        /// contains the weekly task name as a substring. A null subscription array gives false.
        /// </summary>
        public bool ScheduleEventRegisted()
        {
            bool eventRegisted = false;
            EventSubscription[] eventSubscriptions = EventHelper.GetEventSubscription();
            if (eventSubscriptions != null)
            {
                foreach (EventSubscription item in eventSubscriptions)
                {
                    if (item != null && item.Name != null
                        && item.Name.Equals("ScheduleEvent")
                        && item.SubscriptionArgsJson != null
                        && item.SubscriptionArgsJson.Contains(ScheduleWeeklyTaskName))
                    {
                        eventRegisted = true;
                        break;
                    }
                }
            }
            return eventRegisted;
        }

        /// <summary>
        /// Create the update schedule task on the scheduler.
        /// </summary>
        public void CreateTaskSchedule()
        {
            lock (CreateTaskScheduleLock)
            {
                // Existence is checked in the fixed folder under the weekly task name.
                bool isScheduleTaskExist = this._Tool_Schedule.IsExists(ScheduleWeeklyTaskName, ScheduleTaskPath);
                bool groupPolicyUpdated;
                // groupPolicyUpdated is set by the subclass and decides below whether the saved
                // time and day may be reused.
                var needRecreate = NeedRecreate(out groupPolicyUpdated);
                if (isScheduleTaskExist && !needRecreate)
                {
                    UpdateTask();
                }
                else
                {
                    // A group policy change discards the saved time, so a new default trigger is
                    // generated; otherwise the saved XML time and day are kept when both exist.
                    CreateNewTaskSchedule(!groupPolicyUpdated);
                }
                AutoUpdateScheduleDayOfWeekWrapper autoUpdateScheduleDayOfWeek = AutoUpdateScheduleDayOfWeekTask();
                // Runs after the first create or update, so the task may be rebuilt a second time.
                // The policy checks are evaluated left to right and only as far as needed:
                // UpdateTaskScheduleForOldPolicy is called only if the month-or-day policy has not
                // run yet.
                if (!autoUpdateScheduleDayOfWeek.IsMonthOrDayPolicyWasRunned && UpdateTaskScheduleForOldPolicy() && !IsExistsMonthOrDayPolicy())
                {
                    if (autoUpdateScheduleDayOfWeek.IsAutoUpdateScheduleDayOfWeek)
                    {
                        CreateNewTaskScheduleForAutoUpdateScheduleDayOfWeek(autoUpdateScheduleDayOfWeek);
                    }
                    else
                    {
                        // Called with no argument, so the file written just above is read and
                        // deleted and a fresh default time replaces it.
                        CreateNewTaskSchedule();
                    }
                }
            }
        }

        /// <summary>
        /// Delete schedule task for LDM, if Weekly task exists.
        /// </summary>
        public void DeleteScheduleTaskForLDM()
        {
            // Uses the weekly task name exposed by ConfigScheduleTaskSubscription, not this
            // class's constant, and removes it through the event helper only if the scheduler
            // reports it present.
            bool isWeeklyTaskExsits = _Tool_Schedule.IsExists(ConfigScheduleTaskSubscription.WeeklyTaskName, ScheduleTaskPath);
            if (isWeeklyTaskExsits)
            {
                EventHelper.UnRegisterScheduleEvent(ConfigScheduleTaskSubscription.WeeklyTaskName);
            }
        }

        /// <summary>
        /// Delete defer task.
        /// </summary>
        public void DeleteDeferTask()
        {
            if (IsDeferTaskExist())
            {
                // Removal goes through the event helper, and is skipped when the scheduler does
                // not report the defer task.
                EventHelper.UnRegisterScheduleEvent(ConfigScheduleTaskSubscription.DeferTaskName);
            }
        }

        /// <summary>
        /// Whether defer task exist.
        /// </summary>
        public bool IsDeferTaskExist()
        {
            return _Tool_Schedule.IsExists(ConfigScheduleTaskSubscription.DeferTaskName, ScheduleTaskPath);
        }

        /// <summary>
        /// Change schedule task trigger time according to schedule time in UpdateScheduleXML.xml file.
        /// </summary>
        public void ChangeScheduleTime(int startHour, int endHour, bool addDay)
        {
            // Picks a random time inside [startHour, endHour) and applies it to both the task and
            // the XML file. For example, 18 and 21 give hour 18, 19 or 20 with a random minute and
            // second. Random.Next throws ArgumentOutOfRangeException if startHour is greater than
            // endHour.
            Random random = new Random();

            int hour = startHour;
            if (startHour != endHour)
            {
                hour = random.Next(startHour, endHour);
            }
            int minute = random.Next(0, 60);
            int second = random.Next(0, 60);
            DateTime scheduledStartTime = new DateTime(2000, 1, 1, hour, minute, second);
            string scheduledStartTimeString = scheduledStartTime.ToString("s");

            if (_File.Exists(_ScheduleUpdateXMLReader.UpdateScheduleXmlPath))
            {
                // The default trigger supplies the day, and its time is replaced on the next line
                // by the randomized one.
                ScheduleTrigger scheduleTrigger = GetSchedulerTriggerTime(scheduledStartTimeString);
                scheduleTrigger.TriggerTime = scheduledStartTime;
                UpdateScheduleXMLData xmlData = _ScheduleUpdateXMLReader.ReadXMLOrDefault(_ScheduleUpdateXMLReader.UpdateScheduleXmlPath);
                if (xmlData.ScheduleFrequencyState == ScheduleFrequency.Weekly)
                {
                    // For a weekly schedule the file's day set replaces the default day.
                    scheduleTrigger.DaysOfWeek = xmlData.DayOfWeekState;
                    if (addDay)
                    {
                        DaysOfWeek daysOfWeek = DaysOfWeek.Monday;
                        if (xmlData.DayOfWeekState != null)
                        {
                            // Only the first day of the saved set is shifted. An empty set gives
                            // default(DayOfWeek), which is Sunday, and that shifts to Monday;
                            // Thursday shifts to Friday and Friday to Monday.
                            DayOfWeek value = xmlData.DayOfWeekState.Value.ToDayOfWeek().FirstOrDefault();
                            daysOfWeek = AddDayOfWeek(value).ToDaysOfWeek();
                        }
                        xmlData.DayOfWeekState = daysOfWeek;
                        scheduleTrigger.DaysOfWeek = xmlData.DayOfWeekState;
                    }
                }
                LogUtil.Logger.Info("Reset schedule task time to " + scheduledStartTime.ToString("s"));
                // The task is recreated enabled here whatever switch states the file holds.
                _ConfigScheduleTaskSubscription.CreateAutoUpdateTaskSchedule(scheduleTrigger, true);

                // Stored as zero-padded "HH:mm:ss", for example "19:07:42", which
                // GetSchedulerTriggerTime reads back as UTCTimeToCheck.
                xmlData.UTCTimeToCheck = scheduledStartTime.Hour.ToString("00") + ":" + scheduledStartTime.Minute.ToString("00") + ":" + scheduledStartTime.Second.ToString("00");
                _ScheduleUpdateXMLReader.UpdateXml(xmlData);
            }
            else
            {
                // This probably cannot happen
                ScheduleTrigger scheduleTrigger = GetSchedulerTriggerTime();
                // In this branch only the task changes; no XML file is written.
                scheduleTrigger.TriggerTime = scheduledStartTime;
                _ConfigScheduleTaskSubscription.CreateAutoUpdateTaskSchedule(scheduleTrigger, true);
            }
        }

        public IRegisteredTask GetWeeklyScheduleTask()
        {
            return _Tool_Schedule.GetAutoUpdateTaskSchedule();
        }
        /// <summary>
        /// Subclass decides whether the task must be rebuilt, and reports through
        /// groupPolicyUpdated whether the saved time must be discarded.
        /// </summary>
        protected abstract bool NeedRecreate(out bool groupPolicyUpdated);
        protected abstract bool UpdateTaskScheduleForOldPolicy();
        protected abstract bool IsExistsMonthOrDayPolicy();
        /// <summary>
        /// Return schedule task weekday and time
        /// </summary>
        /// <param name="dayOfWeek"></param>
        /// <param name="startTimeDate"></param>
        protected void DefaultGetSchedulerTriggerTime(out DayOfWeek dayOfWeek, out DateTime startTimeDate)
        {
            // The day is always the next weekday after today, even when the existing task's time
            // is kept. The time comes from the task's next run if it has one, else a random hour
            // from 9 to 17 with the current minute and second.
            TaskWrapper scheduleTask = _Tool_Schedule.GetAutoUpdateTask();

            DateTime dateTimeNow = DateTime.Now;
            DayOfWeek today = dateTimeNow.DayOfWeek;
            // Computed from local time, so a run on Friday or Saturday schedules Monday.
            dayOfWeek = AddDayOfWeek(today);

            Random random = new Random();

            // Should set schedule time within Windows active hours
            int hour = random.Next(9, 18);
            int minute = dateTimeNow.Minute;
            int second = dateTimeNow.Second;

            // MinValue means the task has no next run time, so the random values stay.
            if (scheduleTask != null && scheduleTask.NextRunTime != DateTime.MinValue)
            {
                hour = scheduleTask.NextRunTime.Hour;
                minute = scheduleTask.NextRunTime.Minute;
                second = scheduleTask.NextRunTime.Second;
            }

            ScheduleUpdateActiveHoursResult result = GetScheduleUpdateActiveHours();
            // Only the hour moves; the minute and second chosen above are kept, and AddDay is used
            // here only in the log message.
            if (result.NeedChangeSchedulerTime)
            {
                LogUtil.Logger.Info($"Compared with Windows active hour setting. Need to skip current schedule " +
                                    $"task and reset schedule task time, new time between {result.ModifiedHourStart} and {result.ModifiedHourEnd}, " +
                                    $"change day is {result.AddDay}");

                if (result.ModifiedHourStart == result.ModifiedHourEnd)
                {
                    hour = result.ModifiedHourStart;
                }
                else
                {
                    // Upper bound is exclusive, so a range of 8 to 11 gives 8, 9 or 10.
                    hour = random.Next(result.ModifiedHourStart, result.ModifiedHourEnd);
                }
            }

            // The date part is fixed; the callers pass on the time of day through the trigger
            // string.
            startTimeDate = new DateTime(2000, 1, 1, hour, minute, second);
        }

        private void UpdateTask()
        {
            // When neither file exists, an empty path is passed to ReadXMLOrDefault.
            string updateScheduleXMLPath = string.Empty;
            string updateScheduleXMLPluginPath = _ScheduleUpdateXMLReader.GetUpdateScheduleXMLPluginPath();
            if (_File.Exists(_ScheduleUpdateXMLReader.UpdateScheduleXmlPath))
            {
                updateScheduleXMLPath = _ScheduleUpdateXMLReader.UpdateScheduleXmlPath;
            }
            else if (_File.Exists(updateScheduleXMLPluginPath))
            {
                updateScheduleXMLPath = updateScheduleXMLPluginPath;
            }

            //Get new xml date.
            var newXMLData = _ScheduleUpdateXMLReader.ReadXMLOrDefault(updateScheduleXMLPath);
            UpdateScheduleXMLData oldXMLData = null;
            //Get old auto update task.
            TaskWrapper taskWrapper = _Tool_Schedule.GetAutoUpdateTask();
            // The name comparison is exact and case-sensitive, so a task under any other name
            // leaves oldXMLData null and the enabled state unchanged.
            if (taskWrapper != null && taskWrapper.Name.Equals(ScheduleWeeklyTaskName))
            {
                oldXMLData = taskWrapper.ToUpdateScheduleXMLData();
                // The file data is the source of the switch states and the task-derived data
                // receives them, so the file's switches win while the task's trigger values are
                // kept.
                bool isEnabled = IsTaskEnabled(newXMLData, oldXMLData);
                // The scheduler is touched only when the enabled state actually differs.
                if (isEnabled != taskWrapper.Enabled)
                {
                    _ConfigScheduleTaskSubscription.EnableAutoUpdateTaskSchedule(isEnabled);
                }
            }

            //Save ScheduleTask into xml file
            _ScheduleUpdateXMLReader.UpdateXml(oldXMLData);
        }

        private void ConfigPackageTypeSwitch(UpdateScheduleXMLData oldXMLData, UpdateScheduleXMLData xmlData, bool isTaskEnabled)
        {
            try
            {
                // With no package switches stored, both are created following the task's enabled
                // state and inactive. With at least one stored, both are copied over, and a
                // disabled task turns them off.
                if (oldXMLData.DriversAndOtherSwitchState == null && oldXMLData.BIOSAndFirmwareSwitchState == null)
                {
                    xmlData.DriversAndOtherSwitchState = new PackageTypeSwitch()
                    {
                        IsSwitchOn = isTaskEnabled,
                        IsSwitchActive = false
                    };

                    xmlData.BIOSAndFirmwareSwitchState = new PackageTypeSwitch()
                    {
                        IsSwitchOn = isTaskEnabled,
                        IsSwitchActive = false
                    };
                }
                else
                {
                    xmlData.DriversAndOtherSwitchState = oldXMLData.DriversAndOtherSwitchState;
                    xmlData.BIOSAndFirmwareSwitchState = oldXMLData.BIOSAndFirmwareSwitchState;

                    if (!isTaskEnabled)
                    {
                        // If only one switch was stored, a null is dereferenced here when the task
                        // is disabled; the catch below logs it and the switches stay as already
                        // assigned.
                        xmlData.DriversAndOtherSwitchState.IsSwitchOn = false;
                        xmlData.BIOSAndFirmwareSwitchState.IsSwitchOn = false;
                    }
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("Exception when configuring package type switch: " + exception.Message);
            }
        }

        private void CreateNewTaskSchedule(bool keepScheduledTime = false)
        {
            // Reads and deletes the file before anything is created, so the saved data lives only
            // in memory from here on.
            UpdateScheduleXMLData savedXmlData = CheckAndDeleteUpdateScheduleXML();

            ScheduleTrigger scheduleTrigger = GetSchedulerTriggerTime(null, keepScheduledTime ? savedXmlData : null, true);
            var xmlData = scheduleTrigger.ToXMLData();

            // The saved file data supplies the switch states; with no saved file the new task is
            // enabled.
            bool isTaskEnabled = IsTaskEnabled(savedXmlData, xmlData);

            _ConfigScheduleTaskSubscription.CreateAutoUpdateTaskSchedule(scheduleTrigger, isTaskEnabled);
            // The task is created first and the new file is written after it.
            _ScheduleUpdateXMLReader.CreateXML(xmlData);
        }

        private void CreateNewTaskScheduleForAutoUpdateScheduleDayOfWeek(AutoUpdateScheduleDayOfWeekWrapper autoUpdateScheduleDayOfWeek)
        {
            // The saved file is used only for its switch states; its time and day are never reused
            // on this path.
            UpdateScheduleXMLData savedXmlData = CheckAndDeleteUpdateScheduleXML();

            ScheduleTrigger scheduleTrigger = GetSchedulerTriggerTimeForAutoUpdateScheduleDayOfWeek(autoUpdateScheduleDayOfWeek);
            var xmlData = scheduleTrigger.ToXMLData();

            bool isTaskEnabled = IsTaskEnabled(savedXmlData, xmlData);

            _ConfigScheduleTaskSubscription.CreateAutoUpdateTaskSchedule(scheduleTrigger, isTaskEnabled);
            _ScheduleUpdateXMLReader.CreateXML(xmlData);
        }

        /// <summary>
        /// Moves to the next weekday, skipping weekends: Friday and Saturday both become Monday,
        /// Sunday plus one is Monday, and Thursday becomes Friday. Saturday never reaches the
        /// increment, so the result stays inside the enum.
        /// </summary>
        private DayOfWeek AddDayOfWeek(DayOfWeek dw)
        {
            DayOfWeek changedDay;

            //Saturday changed to Monday
            if (dw == DayOfWeek.Friday)
            {
                changedDay = DayOfWeek.Monday;
            }
            //Sunday changed to Monday
            else if (dw == DayOfWeek.Saturday)
            {
                changedDay = DayOfWeek.Monday;
            }
            else
            {
                changedDay = dw + 1;
            }

            return changedDay;
        }

        private UpdateScheduleXMLData CheckAndDeleteUpdateScheduleXML()
        {
            //If config file exists, read it and drop it before the schedule task is recreated.
            UpdateScheduleXMLData updateScheduleXMLData = null;

            // Returns null when the file is missing or cannot be read. If the read succeeds but
            // the delete throws, the data read is still returned.
            if (_File.Exists(_ScheduleUpdateXMLReader.UpdateScheduleXmlPath))
            {
                LogUtil.Logger.Info("ScheduleFile does exist, ScheduleTask doesn't exist, Use ScheduleFile create ScheduleTask");
                try
                {
                    //Get new xml date.
                    updateScheduleXMLData = _ScheduleUpdateXMLReader.ReadXMLOrDefault(_ScheduleUpdateXMLReader.UpdateScheduleXmlPath);
                    _File.Delete(_ScheduleUpdateXMLReader.UpdateScheduleXmlPath);
                }
                catch (Exception)
                {
                    // Need to do nothing.
                }
            }
            else
            {
                LogUtil.Logger.Info("ScheduleFile doesn't exists, ScheduleTask doesn't exists, Random create ScheduleTask  and ScheduleFile");
            }

            return updateScheduleXMLData;
        }

        // Create instance depends on environment variable.
        public static ScheduleUpdateBaseAgent Create(IEnvironmentUtilitiesWrapper environmentUtilitiesWrapper)
        {
            // Builds the concrete dependencies once and shares them: the same
            // ConfigScheduleTaskSubscription goes to the XML reader and to the agent, and the same
            // scheduler wrapper goes to the active-hours helper.
            ScheduleUpdateBaseAgent scheduleUpdateBaseAgent = null;
            ITool_ScheduleWrapper tool_ScheduleWrapper = new Tool_ScheduleWrapper();
            IFileWrapper fileWrapper = new FileWrapper();
            EnvironmentManager environmentManager = EnvironmentManager.Instance;
            var scheduleTaskSubscription = new ConfigScheduleTaskSubscription();
            IRegistryHelper registry = new RegistryHelper();
            var scheduleUpdateXMLReader = new ScheduleUpdateXML.ScheduleUpdateXMLReader(
                fileWrapper, environmentManager, scheduleTaskSubscription);
            IScheduleUpdateActiveHours scheduleUpdateActiveHours = new ScheduleUpdateActiveHours(registry, tool_ScheduleWrapper);
            // CoreSI/bCoreSI
            if (EnvironmentUtilities.IsVantageLEInstalled())
            {
                // Only the commercial agent receives the registry helper and the policy wrapper
                // built from it.
                IADPolicyAgentWrapper aDPolicyAgentWrapper = new ADPolicyAgentWrapper(registry);
                scheduleUpdateBaseAgent = new ScheduleUpdateCommercialAgent(tool_ScheduleWrapper, fileWrapper, scheduleUpdateXMLReader, scheduleTaskSubscription, scheduleUpdateActiveHours, registry,aDPolicyAgentWrapper);
            }
            // Consumer
            else
            {
                scheduleUpdateBaseAgent = new ScheduleUpdateConsumerAgent(tool_ScheduleWrapper, fileWrapper, scheduleUpdateXMLReader, scheduleTaskSubscription, scheduleUpdateActiveHours);
            }
            return scheduleUpdateBaseAgent;
        }
    }
}
