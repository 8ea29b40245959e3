using System.Linq;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;

namespace GarneVel.SystemUpdateAddin
{
    public static class TaskNameEnumExtensions
    {
        /// <summary>
        /// True when no schedule event of this task is registered yet.
        /// </summary>
        public static bool IsFirstTimeScheduler(this ConfigScheduleTaskSubscription.TaskNameEnum taskName)
        {
            string name = ConfigScheduleTaskSubscription.GetTaskName(taskName);
            var subscriptions = EventHelper.GetEventSubscription();
            return subscriptions == null || !subscriptions.Any(s => s?.Name == ScheduleSubArgs.EventName
                && s.SubscriptionArgsJson != null && s.SubscriptionArgsJson.Contains(name));
        }
    }
}
