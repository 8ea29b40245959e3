using System.Collections.Generic;

namespace GenericMessagingAddin.Shared.Telemetry
{
    /// <summary>A metric to send through EventLogger.LogEnforcedMetrics: its name and data.</summary>
    public class MetricEvent
    {
        public string EventName { get; set; }
        public Dictionary<string, string> EventData { get; set; }
    }
}
