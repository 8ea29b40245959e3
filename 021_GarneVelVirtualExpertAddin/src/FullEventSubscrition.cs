using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GarneVel.VirtualExpertAddin
{
    /// <summary>
    /// All event subscriptions of the add-in, as GetEventSubscription returns them.
    /// </summary>
    public class FullEventSubscrition : Serialization<FullEventSubscrition>
    {
        public EventSubscription[] EventSubscriptions { get; set; }
    }
}
