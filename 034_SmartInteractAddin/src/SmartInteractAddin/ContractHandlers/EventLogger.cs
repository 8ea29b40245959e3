/*
 * Sends named telemetry events for the add-in through one lazily created TelemetryLogger, tagged
 * with the add-in name and the assembly version. Log waits synchronously for each send and reports
 * failures only to the local log.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.TelemetryClient;
using System;

namespace SmartInteractAddin.ContractHandlers
{
    internal class EventLogger
    {
        public static EventLogger Instance
        {
            get
            {
                // The lock makes creation happen once, even when several threads read Instance at
                // the same moment.
                lock (g_lockObj)
                {
                    if (g_eventLogger == null)
                    {
                        g_eventLogger = new EventLogger();
                    }
                }

                return g_eventLogger;
            }
        }

        private static string Version
        {
            get
            {
                if (_version == null)
                {
                    _version = typeof(EventLogger).Assembly?.GetName()?.Version?.ToString();
                }

                return _version ?? ("0.0.0.0");
            }
        }

        private EventLogger()
        {
            _companionTelemetryLogger = new TelemetryLogger("SmartInteractAddin", Version, "TELEMETRY_APP_ID");
        }

        public void Log(string eventName, object data)
        {
            try
            {
                // Blocks on Result. A failed send throws here wrapped in an AggregateException,
                // and the catch logs only its outer message, so Log never throws to its caller.
                bool sentToTelemetry = _companionTelemetryLogger.LogEvent(eventName, data).Result;
                if (!sentToTelemetry )
                {
                    LogUtil.Logger.Info("EventLogger: was NOT logged");
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Error("EventLogger: Exception while logging a telemetry event: " + exception.Message);
            }
        }

        private static EventLogger g_eventLogger;
        private static string _version;
        private readonly TelemetryLogger _companionTelemetryLogger;
        private static object g_lockObj = new object();
    }
}
