using Newtonsoft.Json;
using NormeVik.Core.Factories;

namespace NormeVik.Core.Metrics
{
    /// <summary>
    /// Records each metric event, with its data as JSON, in the add-in log.
    /// </summary>
    public class TelemetryLoggerWrapper : ITelemetryLoggerWrapper
    {
        public void LogEvent(string eventName, object eData)
        {
            LoggerFactory.Info<TelemetryLoggerWrapper>($"{eventName}: {JsonConvert.SerializeObject(eData)}");
        }
    }
}
