using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using NormeVik.Core.Enums;
using NormeVik.Core.Wrapper;
using NormeVik.Core.Wrapper.Interfaces;
using NormeVik.Engine.Interfaces;
using NormeVik.Engine.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace NormeVik.Engine.Services
{
    /// <summary>
    /// Builds Windows Task Scheduler XML definitions; dependencies sit in static fields, so each
    /// new instance replaces them for every instance.
    /// </summary>
    public class ScheduleScanTrigger : IScheduleScanTrigger
    {
        private static readonly bool _triggersEnabled = true;
        private static IDateTimeWrapper _dateTimeWrapper;
        private static IWindowsIdentityProvider _windowsIdentity;
        private static string _executableFile;

        /// <summary>
        /// Resolves the helper path at construction; if the folder or executable is missing, the
        /// command path is empty.
        /// </summary>
        public ScheduleScanTrigger() : this(new DateTimeWrapper(), new WindowsIdentityProvider(), GetScheduleEventActionFileLocation()) { }
        public ScheduleScanTrigger(IDateTimeWrapper dateTimeWrapper, IWindowsIdentityProvider windowsIdentity, string executableFile)
        {
            _dateTimeWrapper = dateTimeWrapper;
            _executableFile = executableFile;
            _windowsIdentity = windowsIdentity;
        }

        /// <summary>
        /// Creates a trigger from a 
        /// <see cref="List{XElement}"/>
        /// using Windows XML.
        /// This could contain more than one alarm.
        /// </summary>
        /// <param name="calendarTrigger">Calendar triggers that need to be used in Windows XML to generate the corresponding
        /// <see cref="ScheduleTrigger"/></param>
        /// <param name="scheduleType">Type of schedule <see cref="ScheduleType"/></param>
        /// <returns>MSFT Scheduler XML format.</returns>
        public ScheduleTrigger CreateXmlTrigger(List<XElement> calendarTrigger, ScheduleType scheduleType = ScheduleType.Basic)
        {
            string xmlString = GenerateScheduleXml(scheduleType.ToTaskSchedulerName(), calendarTrigger);
            return ScheduleTrigger.CreateXmlTrigger(xmlString);
        }

        /// <summary>
        /// Creates a daily calendar trigger in XML format compatible with the Windows Task Scheduler.
        /// </summary>
        /// <param name="triggerTime">The time at which the trigger will be activated.</param>
        /// <param name="daysIntervals">The interval, in days, between occurrences of the trigger. The default value is 1 day.</param>
        /// <returns>The created trigger in XML format.</returns>
        public XElement CreateDailyTrigger(DateTime triggerTime, short? daysIntervals = 1)
        {
            // Invariant culture plus a fixed pattern keeps StartBoundary in the ISO form the
            // scheduler parses, e.g. 2024-03-05T14:30:00, whatever the user's locale.
            string startBoundary = triggerTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

            return new XElement(
                "CalendarTrigger",
                new XElement("StartBoundary", startBoundary),
                new XElement("Enabled", _triggersEnabled),
                new XElement("ScheduleByDay",
                    new XElement("DaysInterval", daysIntervals)
                )
            );
        }

        /// <summary>
        /// Creates a weekly calendar trigger in XML format compatible with the Windows Task Scheduler.
        /// </summary>
        /// <param name="triggerTime">The time at which the trigger will be activated.</param>
        /// <param name="weeksIntervals">The interval, in weeks, between occurrences of the trigger. The default value is 1 week.</param>
        /// <param name="days">The days of the week on which the trigger will be activated. Default value is 0111 1111 (127 in decimal),
        /// which corresponds to every day of the week.</param>
        /// <returns>The created trigger in XML format.</returns>
        public XElement CreateWeeklyTrigger(DateTime triggerTime, short? weeksIntervals = 1, DaysOfWeek days = DaysOfWeek.Everyday)
        {
            // The day mask is split bit by bit, so a single day or any combination of days gives
            // one element per selected weekday.
            List<XElement> enabledDays = Enum
                .GetValues(typeof(DaysOfWeek))
                .Cast<DaysOfWeek>()
                .Where(day => day != DaysOfWeek.Everyday)
                .Where(day => (days & day) == day)
                .Select(day => new XElement(day.ToString()))
                .ToList();

            // Everyday is expanded into one element per weekday, since the scheduler schema has no
            // Everyday element.
            if (days == DaysOfWeek.Everyday)
            {
                enabledDays = Enum
                    .GetValues(typeof(DaysOfWeek))
                    .Cast<DaysOfWeek>()
                    .Where(day => day != DaysOfWeek.Everyday)
                    .Select(day => new XElement(day.ToString()))
                    .ToList();
            }

            string startBoundary = triggerTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

            return new XElement(
                "CalendarTrigger",
                new XElement("StartBoundary", startBoundary),
                new XElement("Enabled", _triggersEnabled),
                new XElement("ScheduleByWeek",
                    new XElement("WeeksInterval", weeksIntervals),
                    new XElement("DaysOfWeek", enabledDays)
                )
            );
        }

        /// <summary>
        /// Creates a monthly calendar trigger in XML format compatible with the Windows Task Scheduler.
        /// </summary>
        /// <param name="triggerTime">The time at which the trigger will be activated.</param>
        /// <param name="days">The days of the month on which the alarm is triggered. For instance, if the value is 1, the alarm will be triggered on the first day of the month.</param>
        /// <param name="months">The months of the year in which the alarm will be activated. Default value is 1111 1111 1111 (12 bits), which corresponds to every month of the year.</param>
        /// <returns>The created trigger in XML format.</returns>
        public XElement CreateMonthlyTrigger(DateTime triggerTime, int[] days, MonthsOfYear months = MonthsOfYear.Everymonth)
        {
            // Each entry becomes its own Day element; values are written as given, with no range
            // or duplicate check, and an empty array gives an empty DaysOfMonth.
            List<XElement> monthDays = days.Select(day => new XElement("Day", day.ToString())).ToList();
            // As in the weekly case, the month mask is split bit by bit, so any combination
            // works; the combined values Everymonth and AllMonthsExceptFeb are skipped so they are
            // never emitted as elements.
            List<XElement> monthNames = Enum
                .GetValues(typeof(MonthsOfYear))
                .Cast<MonthsOfYear>()
                .Where(month => month != MonthsOfYear.Everymonth && month != MonthsOfYear.AllMonthsExceptFeb)
                .Where(month => (months & month) == month)
                .Select(month => new XElement(month.ToString()))
                .ToList();

            string startBoundary = triggerTime.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

            return new XElement(
                "CalendarTrigger",
                new XElement("StartBoundary", startBoundary),
                new XElement("Enabled", _triggersEnabled),
                new XElement("ScheduleByMonth",
                    new XElement("DaysOfMonth", monthDays),
                    new XElement("Months", monthNames)
                )
            );
        }

        #region Private Methods

        /// <summary>
        /// Assembles the full task document; the triggers are inserted unchanged under Triggers.
        /// </summary>
        private static string GenerateScheduleXml(string scheduleType, List<XElement> calendarTriggers)
        {
            string taskMscNamespace = "http://schemas.microsoft.com/windows/2004/02/mit/task";
            string taskFileVersion = "1.2";
            string registrationInfoAuthor = "Evritra Group Ltd.";
            // The K specifier appends the local UTC offset, e.g. 2024-03-05T14:30:00.0+01:00.
            string registrationInfoDate = _dateTimeWrapper.Now.ToString("yyyy-MM-ddTHH:mm:ss.0K", CultureInfo.InvariantCulture);
            string registrationInfoUri = $"\\Evritra\\Vantage\\Schedule\\{scheduleType}";
            string principalsIdValue = "Author";
            // The task runs as the current user's SID at least privilege, so the scan never gets
            // elevated rights from this definition.
            string principalsUserIdValue = _windowsIdentity.GetCurrentUserSid();
            string principalsRunLevel = RunLevelEnum.LeastPrivilege.ToString();
            bool settingsAllowHardTerminate = true;
            bool settingsStartWhenAvailable = true;
            bool settingsRunOnlyIfNetworkAvailable = false;
            bool settingsAllowStartOnDemand = true;
            bool settingsEnabled = true;
            bool settingsHidden = false;
            // With RunOnlyIfIdle the task waits up to an hour for five idle minutes and is stopped
            // when idle ends; it does not restart when the machine goes idle again.
            bool settingsRunOnlyIfIdle = true;
            bool settingsWakeToRun = false;
            string settingsMultipleInstancesPolicy = MultipleInstancesPolicyEnum.Queue.ToString();
            string durationTimeSpan = TimeSpanToXsDuration(TimeSpan.FromMinutes(5));
            bool settingsDisallowStartIfOnBatteries = true;
            bool settingsStopIfGoingOnBatteries = false;
            bool settingsIdleSettingsStopOnIdleEnd = true;
            bool settingsIdleSettingsRestartOnIdle = false;
            string settingsWaitTimeoutTimeSpan = TimeSpanToXsDuration(TimeSpan.FromHours(1));
            string settingsExecutionTimeLimitTimeSpan = TimeSpanToXsDuration(TimeSpan.FromHours(72));
            // Priority 7 is the scheduler's below-normal band, which keeps the scan behind
            // interactive work.
            int settingsPriority = 7;
            string actionsContext = "Author";
            string actionsExecCommand = _executableFile;
            // The schedule name is passed as the only argument, so the helper can tell which
            // schedule started it.
            string actionsExecArguments = scheduleType;

            // Only the root carries the task namespace, so child elements are serialised with
            // xmlns="", which is removed below.
            XElement eventSubscriptionTaskNode = new XElement(XName.Get("Task", taskMscNamespace),
                    new XAttribute("version", taskFileVersion),
                    new XElement("RegistrationInfo",
                        new XElement("Author", registrationInfoAuthor),
                        new XElement("Date", registrationInfoDate),
                        new XElement("URI", registrationInfoUri)
                    ),
                    new XElement("Triggers",
                        calendarTriggers
                    ),
                    new XElement("Principals",
                        new XElement("Principal",
                            new XAttribute("id", principalsIdValue),
                            new XElement("UserId", principalsUserIdValue),
                            new XElement("RunLevel", principalsRunLevel)
                        )
                    ),
                    new XElement("Settings",
                        new XElement("MultipleInstancesPolicy", settingsMultipleInstancesPolicy),
                        new XElement("DisallowStartIfOnBatteries", settingsDisallowStartIfOnBatteries),
                        new XElement("StopIfGoingOnBatteries", settingsStopIfGoingOnBatteries),
                        new XElement("AllowHardTerminate", settingsAllowHardTerminate),
                        new XElement("StartWhenAvailable", settingsStartWhenAvailable),
                        new XElement("RunOnlyIfNetworkAvailable", settingsRunOnlyIfNetworkAvailable),
                        new XElement("IdleSettings",
                            new XElement("Duration", durationTimeSpan),
                            new XElement("WaitTimeout", settingsWaitTimeoutTimeSpan),
                            new XElement("StopOnIdleEnd", settingsIdleSettingsStopOnIdleEnd),
                            new XElement("RestartOnIdle", settingsIdleSettingsRestartOnIdle)
                        ),
                        new XElement("AllowStartOnDemand", settingsAllowStartOnDemand),
                        new XElement("Enabled", settingsEnabled),
                        new XElement("Hidden", settingsHidden),
                        new XElement("RunOnlyIfIdle", settingsRunOnlyIfIdle),
                        new XElement("WakeToRun", settingsWakeToRun),
                        new XElement("ExecutionTimeLimit", settingsExecutionTimeLimitTimeSpan),
                        new XElement("Priority", settingsPriority)
                    ),
                    new XElement("Actions",
                        new XAttribute("Context", actionsContext),
                        new XElement("Exec",
                            new XElement("Command", actionsExecCommand),
                            new XElement("Arguments", actionsExecArguments)
                        )
                    )
                );

            StringBuilder sb = new StringBuilder();
            // The declaration says UTF-16 to match the .NET string handed to the scheduler;
            // XElement.ToString leaves the declaration out.
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-16\"?>");
            sb.AppendLine(eventSubscriptionTaskNode.ToString());
            // Removing the empty namespace declarations lets the children inherit the task
            // namespace when the text is parsed again.
            return sb.ToString().Replace(" xmlns=\"\"", string.Empty);
        }

        /// <summary>
        /// Builds an xs:duration. Whole days come from TotalDays, so 72 hours gives P3D, 1 hour
        /// gives PT1H and 5 minutes gives PT5M. Milliseconds are dropped, and a zero span gives
        /// "P".
        /// </summary>
        private static string TimeSpanToXsDuration(TimeSpan timeSpan)
        {
            int totalDays = (int)timeSpan.TotalDays;
            int hours = timeSpan.Hours;
            int minutes = timeSpan.Minutes;
            int seconds = timeSpan.Seconds;

            string days = totalDays > 0 ? $"{totalDays}D" : string.Empty;
            List<string> timeComponents = new List<string>();

            if (hours > 0) timeComponents.Add($"{hours}H");
            if (minutes > 0) timeComponents.Add($"{minutes}M");
            if (seconds > 0) timeComponents.Add($"{seconds}S");

            string time = timeComponents.Count > 0 ? "T" + string.Join(string.Empty, timeComponents) : string.Empty;

            return $"P{days}{time}";
        }

        private static string GetScheduleEventActionFileLocation()
        {
            string scheduleExecutableFolderPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)}\\Evritra\\VantageService";
            string scheduleExecutableFileName = "ScheduleEventAction.exe";
            DirectoryInfo baseDirInfo = new DirectoryInfo(scheduleExecutableFolderPath);
            if (!baseDirInfo.Exists)
            {
                return string.Empty;
            }
            // The search covers subfolders too; if several copies exist, the most recently written
            // one wins.
            FileInfo[] files = baseDirInfo.GetFiles(scheduleExecutableFileName, SearchOption.AllDirectories);
            if (files.Length == 0)
            {
                return string.Empty;
            }
            FileInfo latestFile = files.OrderByDescending(f => f.LastWriteTime).First();
            return latestFile.FullName;
        }
        #endregion
    }
}
