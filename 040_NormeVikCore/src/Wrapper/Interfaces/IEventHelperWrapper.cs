/*
 * Contract for registering and unregistering scheduled events, reading a schedule's next run time
 * and listing subscriptions. EventHelperWrapper implements it by forwarding to EventHelper.
 */
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;

using System;

namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface IEventHelperWrapper
    {
        /// <inheritdoc />
        int RegisterEvent(ScheduleSubArgs eventSubArgs);

        /// <inheritdoc />
        int UnRegisterScheduleEvent(string taskName);

        /// <inheritdoc />
        DateTime GetNextRunTime(string scheduleName);

        /// <inheritdoc />
        EventSubscription[] GetEventSubscription();
    }
}
