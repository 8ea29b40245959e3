using System.Collections.Generic;
using Evritra.VantageService.Utilities.TelemetryClient;

namespace SecurityCenter.Utilities
{
    /// <summary>
    /// Records McAfee usage metrics: each is sent by name with its fields through the service's
    /// telemetry logger.
    /// </summary>
    public static class MetricCollection
    {
        private static readonly TelemetryLogger _telemetryLogger = new TelemetryLogger("SecurityCenter",
            typeof(MetricCollection).Assembly.GetName().Version.ToString(), "SecurityCenter");

        public static void McAfeeCallFailed(string callType, string status, string errorMessage)
        {
            _telemetryLogger.LogEvent("McAfeeCallFailed", new { CallType = callType, Status = status, ErrorMessage = errorMessage });
        }

        public static void McAfeeSubscriptionChange(string itemName, string status)
        {
            _telemetryLogger.LogEvent("McAfeeSubscriptionChange", new Dictionary<string, string> { [itemName] = status });
        }
    }
}
