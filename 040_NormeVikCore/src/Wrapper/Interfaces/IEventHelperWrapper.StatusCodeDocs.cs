/*
 * Wraps schedule-event operations: registering a schedule, removing one by task name, reading a
 * schedule's next run time and listing current subscriptions.
 */
using System;
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;

namespace NormeVik.Core.Wrapper.Interfaces
{
    /// <summary>
    /// Interface representing a wrapper for event-related operations.
    /// </summary>
    public interface IEventHelperWrapper
    {
        /// <summary>
        /// Returns an int result code whose meaning is set by the implementing class.
        /// </summary>
        int RegisterEvent(ScheduleSubArgs eventSubArgs);
        int UnRegisterScheduleEvent(string taskName);
        DateTime GetNextRunTime(string scheduleName);
        EventSubscription[] GetEventSubscription();
    }
}
