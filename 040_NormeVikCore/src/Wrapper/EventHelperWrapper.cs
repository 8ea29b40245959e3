/*
 * Instance wrapper over the static EventHelper for registering and unregistering schedules,
 * reading a schedule's next run time and listing subscriptions. Each member forwards directly, so
 * return values and exceptions come from EventHelper unchanged.
 */
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;

using NormeVik.Core.Wrapper.Interfaces;

using System;

namespace NormeVik.Core.Wrapper
{
    public class EventHelperWrapper : IEventHelperWrapper
    {
        /// <inheritdoc />
        public int RegisterEvent(ScheduleSubArgs eventSubArgs) => EventHelper.RegisterEvent(eventSubArgs);

        /// <inheritdoc />
        public int UnRegisterScheduleEvent(string taskName) => EventHelper.UnRegisterScheduleEvent(taskName);

        /// <inheritdoc />
        public DateTime GetNextRunTime(string scheduleName) => EventHelper.GetNextRunTime(scheduleName);

        /// <inheritdoc />
        public EventSubscription[] GetEventSubscription() => EventHelper.GetEventSubscription();
    }
}
