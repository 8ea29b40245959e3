using UsageReminder.Utilities;

namespace TalviRio.Utilities
{
    /// <summary>
    /// Reads hypothesis settings through the usage reminder's HypothesisAgent (the service's device
    /// filter).
    /// </summary>
    public class HypothesisHelper : HypothesisAgent, IHypothesisHelper
    {
    }
}
