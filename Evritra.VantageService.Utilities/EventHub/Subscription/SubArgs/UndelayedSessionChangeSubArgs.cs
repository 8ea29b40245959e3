using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    /// <summary>
    /// Asks for the given session changes as soon as they happen, not after the service's delay.
    /// </summary>
    public class UndelayedSessionChangeSubArgs : Serialization<UndelayedSessionChangeSubArgs>
    {
        public const string EventName = "UndelayedSessionChangeEvent";

        public SessionChangeTrigger[] Triggers { get; set; }
    }
}
