using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.EventHub.Subscription
{
    /// <summary>
    /// One event that an add-in subscribed to, with the JSON of its arguments.
    /// </summary>
    public class EventSubscription : Serialization<EventSubscription>
    {
        public string Name { get; set; }

        public string SubscriptionArgsJson { get; set; }
    }
}
