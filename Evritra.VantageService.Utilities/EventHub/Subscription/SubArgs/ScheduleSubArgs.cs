using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    /// <summary>
    /// The arguments of a schedule event subscription: the add-in's scheduled tasks.
    /// </summary>
    public class ScheduleSubArgs : Serialization<ScheduleSubArgs>
    {
        public const string EventName = "ScheduleEvent";

        public ScheduleSubscription[] Schedules { get; set; }
    }
}
