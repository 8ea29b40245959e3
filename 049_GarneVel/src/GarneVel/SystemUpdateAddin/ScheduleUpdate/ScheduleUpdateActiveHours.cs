/*
 * Decides whether the auto-update task has to move out of the Windows Update active hours. The
 * active hours are read from the registry, first in the 64-bit view and then in the other view.
 * They are compared with the hour of the scheduled task's next run. The result holds a change
 * flag, a replacement hour window and whether the run falls on the next day. Exceptions in either
 * stage are logged and give a no-change result.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using System;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    /// <summary>
    /// ModifiedHourStart and ModifiedHourEnd are -1 when no window was computed; only
    /// NeedChangeSchedulerTime can be set after construction.
    /// </summary>
    public struct ScheduleUpdateActiveHoursResult
    {
        public ScheduleUpdateActiveHoursResult(bool needChangeSchedulerTime, int modifiedHourStart, int modifiedHourEnd, bool addDay)
        {
            NeedChangeSchedulerTime = needChangeSchedulerTime;
            ModifiedHourStart = modifiedHourStart;
            ModifiedHourEnd = modifiedHourEnd;
            AddDay = addDay;
        }

        /// <summary>
        /// Because the argument is optional, this also serves as the parameterless form: no window
        /// and no added day.
        /// </summary>
        public ScheduleUpdateActiveHoursResult(bool needChangeSchedulerTime = false)
        {
            NeedChangeSchedulerTime = needChangeSchedulerTime;
            ModifiedHourStart = -1;
            ModifiedHourEnd = -1;
            AddDay = false;
        }

        public bool NeedChangeSchedulerTime { get; set; }
        public int ModifiedHourStart { get; }
        public int ModifiedHourEnd { get; }
        public bool AddDay { get; }

    }

    /// <summary>
    /// Success is true only when both registry values parsed to non-negative numbers; otherwise the
    /// hours carry no meaning.
    /// </summary>
    public class GetWindowsActiveHourSettingResult
    {
        public int ActiveHourStart { get; internal set; }
        public int ActiveHourEnd { get; internal set; }
        public bool Success { get; internal set; }
    }

    public class ScheduleUpdateActiveHours : IScheduleUpdateActiveHours
    {
        
        public ScheduleUpdateActiveHours(IRegistryQuery registryQuery, ITool_ScheduleWrapper tool_ScheduleWrapper)
        {
            _RegistryQuery = registryQuery;
            _Tool_Schedule = tool_ScheduleWrapper;
        }

        /// <summary>
        /// The relation of start to end picks one of three cases, and a missing task (hour
        /// int.MinValue) counts as a clash in every case.
        /// </summary>
        public ScheduleUpdateActiveHoursResult GetChangeSchedulerTime()
        {
            bool needChangeSchedulerTime = false;
            bool addDay = false;
            int modifiedHourStart = -1;
            int modifiedHourEnd = -1;
            try
            {
                var settingResult = GetActiveHourSetting();
                if (settingResult.Success)
                {
                    int activeHourStart = settingResult.ActiveHourStart;
                    int activeHourEnd = settingResult.ActiveHourEnd;
                    int scheduleTaskHour = this.GetScheduleTaskHour();
                    // Same-day window, for example 8 to 17: a task at 10 gives the window 17 to
                    // 24, while a task at 20 or 7 needs no change.
                    if (activeHourStart < activeHourEnd)
                    {
                        //ActiveTime in day
                        if (scheduleTaskHour == int.MinValue || ((scheduleTaskHour >= 0) && scheduleTaskHour >= activeHourStart && scheduleTaskHour < activeHourEnd))
                        {
                            needChangeSchedulerTime = true;
                            modifiedHourStart = activeHourEnd;
                            modifiedHourEnd = 24;
                        }
                    }
                    else if (activeHourStart > activeHourEnd)
                    {
                        //ActiveTime across bettwen today and tomorrow
                        if (scheduleTaskHour == int.MinValue || (scheduleTaskHour >= 0 && (scheduleTaskHour >= activeHourStart || scheduleTaskHour < activeHourEnd)))
                        {
                            if (scheduleTaskHour >= activeHourStart)
                            {
                                addDay = true;
                            }
                            needChangeSchedulerTime = true;
                            modifiedHourStart = activeHourEnd;
                            modifiedHourEnd = activeHourStart;
                        }
                    }
                    else
                    {
                        //ActiveHourStart == activeHourEnd
                        if (scheduleTaskHour == int.MinValue || ((scheduleTaskHour >= 0) && scheduleTaskHour >= activeHourStart))
                        {
                            // Equal start and end, for example both 8: only a task at 8 or later
                            // (or no task) triggers a change, with the window 8 to 7 on the next
                            // day; a task at 5 is left alone.
                            needChangeSchedulerTime = true;
                            addDay = true;
                            modifiedHourStart = activeHourEnd;
                            modifiedHourEnd = activeHourStart - 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception leaves the initial values, so the caller gets
                // NeedChangeSchedulerTime false with both hours at -1.
                Logger.Info("NeedChangeSchedulerTime got exception:" + ex.Message);
            }
            return new ScheduleUpdateActiveHoursResult(needChangeSchedulerTime, modifiedHourStart, modifiedHourEnd, addDay);
        }

        public GetWindowsActiveHourSettingResult GetActiveHourSetting()
        {
            GetWindowsActiveHourSettingResult result = new GetWindowsActiveHourSettingResult();
            try
            {
                // The other registry view is tried only when the 64-bit view gives no valid pair.
                result = GetWindowsActiveHourSetting(true);
                if(!result.Success)
                {
                    result = GetWindowsActiveHourSetting(false);
                }
            }
            catch (Exception ex)
            {
                // A non-numeric value makes int.Parse throw and lands here. The last assigned
                // result is kept, so a throw in the first read skips the fallback and returns
                // Success false.
                Logger.Info("Get windows active hour setting got exception:" + ex.Message);
            }
            return result;
        }

        private GetWindowsActiveHourSettingResult GetWindowsActiveHourSetting(bool view64)
        {
            GetWindowsActiveHourSettingResult result = new GetWindowsActiveHourSettingResult();
            string activeHourStartStr = _RegistryQuery.QueryValue(ACTIVE_HOURS_REG_PATH, ACTIVE_HOURS_START_REG_KEY, view64);
            string activeHourEndStr = _RegistryQuery.QueryValue(ACTIVE_HOURS_REG_PATH, ACTIVE_HOURS_END_REG_KEY, view64);
            // A null or empty value for either key skips parsing, and Success stays false.
            if (!string.IsNullOrEmpty(activeHourStartStr) && !string.IsNullOrEmpty(activeHourEndStr))
            {
                result.ActiveHourStart = int.Parse(activeHourStartStr);
                result.ActiveHourEnd = int.Parse(activeHourEndStr);
                Logger.Info(string.Format("Get windows active hour setting. Between {0} and {1}", result.ActiveHourStart, result.ActiveHourEnd));
                // Negative numbers are logged but rejected, which sends GetActiveHourSetting on to
                // the other view.
                if (result.ActiveHourStart >= 0 && result.ActiveHourEnd >= 0)
                {
                    result.Success = true;
                }
            }
            return result;
        }

        private int GetScheduleTaskHour()
        {
            TaskScheduler.IRegisteredTask autoScheduleTask = _Tool_Schedule.GetAutoUpdateTaskSchedule();
            // int.MinValue marks a missing task, and GetChangeSchedulerTime treats it as a clash
            // with the active hours.
            int taskHour = int.MinValue;
            if (autoScheduleTask != null)
            {
                DateTime nextRunTime = autoScheduleTask.NextRunTime;
                taskHour = nextRunTime.Hour >= 0 ? nextRunTime.Hour : int.MinValue;
            }
            return taskHour;
        }
      
        /// <summary>
        /// Both active-hour values sit under this key, and each is queried separately with the same
        /// view flag.
        /// </summary>
        public const string ACTIVE_HOURS_REG_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\WindowsUpdate\UX\Settings";
        
        public const string ACTIVE_HOURS_START_REG_KEY = "ActiveHoursStart";
        
        public const string ACTIVE_HOURS_END_REG_KEY = "ActiveHoursEnd";

        private readonly IRegistryQuery _RegistryQuery = null;

        private readonly ITool_ScheduleWrapper _Tool_Schedule = null;


    }
}
