using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.EventHub
{
    /// <summary>
    /// The running add-in's event subscriptions, kept in subscriptions.json in its data folder,
    /// where the service reads them. The methods answer 0 for success, else an error code.
    /// </summary>
    public static class EventHelper
    {
        public const int Success = 0;

        public const int Failed = 1;

        public const int NotFound = 2;

        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Raised for each custom event an add-in fires; the service hands it on to the add-ins.
        /// </summary>
        public static event Action<Event> CustomEventFired;

        private static string StoreFile => Path.Combine(VantageConfigUtil.AddinConfigRoot, AddinEnvironment.AddinName ?? string.Empty, "subscriptions.json");

        public static EventSubscription[] GetEventSubscription()
        {
            lock (SyncRoot)
            {
                return Load().ToArray();
            }
        }

        public static int FireCustomEvent(Event customEvent)
        {
            CustomEventFired?.Invoke(customEvent);
            return Success;
        }

        public static int RegisterCustomEvent(EventSubscription subscription)
        {
            return ChangeSubscriptions(subscriptions =>
            {
                subscriptions.RemoveAll(s => s.Name == subscription.Name);
                subscriptions.Add(subscription);
                return Success;
            });
        }

        public static int UnRegisterCustomEvent(EventSubscription subscription)
        {
            return ChangeSubscriptions(subscriptions => subscriptions.RemoveAll(s => s.Name == subscription.Name) > 0 ? Success : NotFound);
        }

        /// <summary>
        /// Subscribes the add-in to the given session changes without delay; a second call replaces the first.
        /// </summary>
        public static int RegisterEvent(UndelayedSessionChangeSubArgs subArgs)
        {
            return RegisterCustomEvent(new EventSubscription { Name = UndelayedSessionChangeSubArgs.EventName, SubscriptionArgsJson = subArgs.ToJson() });
        }

        public static int UnRegisterEvent(UndelayedSessionChangeSubArgs subArgs)
        {
            return UnRegisterCustomEvent(new EventSubscription { Name = UndelayedSessionChangeSubArgs.EventName });
        }

        /// <summary>
        /// Adds the scheduled tasks to the add-in's schedule event; a task of the same name is replaced.
        /// </summary>
        public static int RegisterEvent(ScheduleSubArgs subArgs)
        {
            return Change(schedules =>
            {
                var names = subArgs.Schedules.Select(schedule => schedule.TaskName).ToList();
                schedules.RemoveAll(schedule => names.Contains(schedule.TaskName));
                schedules.AddRange(subArgs.Schedules);
                return Success;
            });
        }

        /// <summary>
        /// Removes the add-in's scheduled tasks of these names.
        /// </summary>
        public static int UnRegisterEvent(ScheduleSubArgs subArgs)
        {
            var names = subArgs.Schedules.Select(schedule => schedule.TaskName).ToList();
            return Change(schedules => schedules.RemoveAll(schedule => names.Contains(schedule.TaskName)) > 0 ? Success : NotFound);
        }

        /// <summary>
        /// Removes the watched registry keys of these friendly names from the add-in's registry
        /// change subscription.
        /// </summary>
        public static int UnRegisterEvent(RegistryChangeEventSubArgs subArgs)
        {
            var names = subArgs.Keys.Select(key => key.FriendlyName).ToList();
            return ChangeSubscriptions(subscriptions =>
            {
                EventSubscription registry = subscriptions.FirstOrDefault(s => s.Name == RegistryChangeEventSubArgs.EventName);
                var keys = RegistryChangeEventSubArgs.FromJson(registry?.SubscriptionArgsJson)?.Keys?.ToList() ?? new List<RegistryChangeSubscription>();
                if (keys.RemoveAll(key => names.Contains(key.FriendlyName)) == 0)
                {
                    return NotFound;
                }
                subscriptions.Remove(registry);
                if (keys.Count > 0)
                {
                    subscriptions.Add(new EventSubscription { Name = RegistryChangeEventSubArgs.EventName, SubscriptionArgsJson = new RegistryChangeEventSubArgs { Keys = keys.ToArray() }.ToJson() });
                }
                return Success;
            });
        }

        public static int UnRegisterScheduleEvent(string taskName)
        {
            return Change(schedules => schedules.RemoveAll(schedule => schedule.TaskName == taskName) > 0 ? Success : NotFound);
        }

        /// <summary>
        /// The next run of the named task, or DateTime.MinValue when it is not scheduled.
        /// </summary>
        public static DateTime GetNextRunTime(string scheduleName)
        {
            DateTime now = DateTime.Now;
            return Schedules(GetEventSubscription()).Where(schedule => schedule.TaskName == scheduleName)
                .SelectMany(schedule => schedule.Triggers ?? new ScheduleTrigger[0])
                .Select(trigger => trigger.NextRunAfter(now))
                .Where(run => run != DateTime.MinValue).DefaultIfEmpty(DateTime.MinValue).Min();
        }

        private static int Change(Func<List<ScheduleSubscription>, int> change)
        {
            return ChangeSubscriptions(subscriptions =>
            {
                List<ScheduleSubscription> schedules = Schedules(subscriptions);
                int result = change(schedules);
                subscriptions.RemoveAll(subscription => subscription.Name == ScheduleSubArgs.EventName);
                if (schedules.Count > 0)
                {
                    var args = new ScheduleSubArgs { Schedules = schedules.ToArray() };
                    subscriptions.Add(new EventSubscription { Name = ScheduleSubArgs.EventName, SubscriptionArgsJson = args.ToJson() });
                }
                return result;
            });
        }

        private static int ChangeSubscriptions(Func<List<EventSubscription>, int> change)
        {
            try
            {
                lock (SyncRoot)
                {
                    List<EventSubscription> subscriptions = Load();
                    int result = change(subscriptions);
                    Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
                    File.WriteAllText(StoreFile, JsonConvert.SerializeObject(subscriptions));
                    return result;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogUtil.Logger.Error("event subscription not saved: " + ex.Message);
                return Failed;
            }
        }

        private static List<EventSubscription> Load()
        {
            return File.Exists(StoreFile)
                ? JsonConvert.DeserializeObject<List<EventSubscription>>(File.ReadAllText(StoreFile))
                : new List<EventSubscription>();
        }

        private static List<ScheduleSubscription> Schedules(IEnumerable<EventSubscription> subscriptions)
        {
            EventSubscription schedule = subscriptions.FirstOrDefault(subscription => subscription.Name == ScheduleSubArgs.EventName);
            return ScheduleSubArgs.FromJson(schedule?.SubscriptionArgsJson)?.Schedules?.ToList() ?? new List<ScheduleSubscription>();
        }
    }
}
