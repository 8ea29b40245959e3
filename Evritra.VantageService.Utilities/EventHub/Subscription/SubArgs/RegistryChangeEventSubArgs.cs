using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    /// <summary>
    /// The registry keys whose changes an add-in is told of.
    /// </summary>
    public class RegistryChangeEventSubArgs : Serialization<RegistryChangeEventSubArgs>
    {
        public const string EventName = "RegistryChangeEvent";

        public RegistryChangeSubscription[] Keys { get; set; }
    }
}
