using Evritra.VantageService.Utilities.TelemetryClient;
using Newtonsoft.Json;
using NormeVik.Core.Factories;
using NormeVik.Core.Utils;

namespace NormeVik.Core.Metrics
{
    /// <summary>
    /// Sends each metric event through the service's telemetry logger and records it, with its data
    /// as JSON, in the add-in log.
    /// </summary>
    public class TelemetryLoggerWrapper : ITelemetryLoggerWrapper
    {
        private static readonly TelemetryLogger _telemetryLogger = new TelemetryLogger("NormeVik", AddinInfoUtils.GetAddinVersion(), "NormeVik");

        public void LogEvent(string eventName, object eData)
        {
            LoggerFactory.Info<TelemetryLoggerWrapper>($"{eventName}: {JsonConvert.SerializeObject(eData)}");
            _telemetryLogger.LogEvent(eventName, eData);
        }
    }
}
