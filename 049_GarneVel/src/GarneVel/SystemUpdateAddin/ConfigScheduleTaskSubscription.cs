using System;
using System.Globalization;
using System.Linq;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Rendavan.Environment;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Registers the add-in's schedule events (weekly update, defer, once and pending-once tasks)
    /// with the service, which runs them as tasks under \Evritra\Vantage\Schedule.
    /// Commands of Run/Execute: CREATEDEFER time, DELETEDEFER, CREATEONCE time, CREATE_PENDING_ONCE time.
    /// </summary>
    public class ConfigScheduleTaskSubscription : IConfigScheduleTaskSubscription
    {
        public const string WeeklyTaskName = "ZenviDex_WeeklyTask";
        public const string DeferTaskName = "ZenviDex_DeferTask";
        public const string OnceTaskName = "ZenviDex_OnceTask";
        public const string PendingUpdateOnceTaskName = "ZenviDex_PendingUpdateOnceTask";
        public const string ScheduleTaskPath = @"\Evritra\Vantage\Schedule";
        public const string PendingUpdateOnceTaskPath = ScheduleTaskPath + @"\" + PendingUpdateOnceTaskName;

        public enum TaskNameEnum
        {
            AutomaticUpdate,
            Defer,
            Once,
            PendingUpdateOnce
        }

        public static string GetAppDataFolder()
        {
            return EnvironmentManager.GetAppDataFolder();
        }

        public static int Execute(string[] args)
        {
            return new ConfigScheduleTaskSubscription().RunCommand(args);
        }

        public void Run(string[] args)
        {
            RunCommand(args);
        }

        public void EnableAutoUpdateTaskSchedule(bool isEnabled = true)
        {
            if (!isEnabled)
            {
                EventHelper.UnRegisterScheduleEvent(WeeklyTaskName);
            }
            LogUtil.Logger.Info("EnableAutoUpdateTaskSchedule: " + isEnabled);
        }

        public int CreateAutoUpdateTaskSchedule(ScheduleTrigger scheduleTrigger, bool isEnabled)
        {
            EventHelper.UnRegisterScheduleEvent(WeeklyTaskName);
            if (!isEnabled)
            {
                return EventHelper.Success;
            }
            return Register(WeeklyTaskName, scheduleTrigger);
        }

        public static string GetTaskName(TaskNameEnum taskName)
        {
            switch (taskName)
            {
                case TaskNameEnum.Defer: return DeferTaskName;
                case TaskNameEnum.Once: return OnceTaskName;
                case TaskNameEnum.PendingUpdateOnce: return PendingUpdateOnceTaskName;
                default: return WeeklyTaskName;
            }
        }

        private int RunCommand(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return EventHelper.Failed;
            }
            LogUtil.Logger.Info("ConfigScheduleTaskSubscription: " + string.Join(" ", args));
            switch (args[0].ToUpperInvariant())
            {
                case "CREATEDEFER":
                    return RegisterOnce(DeferTaskName, args);
                case "DELETEDEFER":
                    return EventHelper.UnRegisterScheduleEvent(DeferTaskName);
                case "CREATEONCE":
                    return RegisterOnce(OnceTaskName, args);
                case "CREATE_PENDING_ONCE":
                    return RegisterOnce(PendingUpdateOnceTaskName, args);
                default:
                    LogUtil.Logger.Warn("ConfigScheduleTaskSubscription: unknown command " + args[0]);
                    return EventHelper.Failed;
            }
        }

        private static int RegisterOnce(string taskName, string[] args)
        {
            if (args.Length < 2 || !DateTime.TryParse(args[1], CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
            {
                return EventHelper.Failed;
            }
            string xml = "<Triggers><CalendarTrigger><StartBoundary>" + time.ToString("s", CultureInfo.InvariantCulture)
                + "</StartBoundary><ScheduleByDay><DaysInterval>1</DaysInterval></ScheduleByDay></CalendarTrigger></Triggers>";
            EventHelper.UnRegisterScheduleEvent(taskName);
            return Register(taskName, ScheduleTrigger.CreateXmlTrigger(xml));
        }

        private static int Register(string taskName, ScheduleTrigger trigger)
        {
            return EventHelper.RegisterEvent(new ScheduleSubArgs
            {
                Schedules = new[] { new ScheduleSubscription { TaskName = taskName, Triggers = new[] { trigger } } }
            });
        }
    }
}
