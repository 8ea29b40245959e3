using System;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.TelemetryClient;

namespace RenveVel.Services
{
    /// <summary>
    /// Sends the add-in's usage events to the telemetry add-in through the service; after Stop,
    /// events are dropped.
    /// </summary>
    public class EventLogger
    {
        private static readonly object gLockObj = new object();
        private static EventLogger gEventLogger;

        private readonly TelemetryLogger _telemetryLogger;
        private bool _stopped;

        private EventLogger()
        {
            string version = typeof(EventLogger).Assembly.GetName().Version?.ToString() ?? "0.0.0.0";
            _telemetryLogger = new TelemetryLogger("RenveVel", version, "RenveVel");
        }

        public static EventLogger Instance
        {
            get
            {
                lock (gLockObj)
                {
                    return gEventLogger ?? (gEventLogger = new EventLogger());
                }
            }
        }

        public void Log(UserEvent userEvent)
        {
            if (_stopped || userEvent == null)
            {
                return;
            }
            LogUtil.Logger.Info($"Log event {userEvent.EventName}");
            _ = _telemetryLogger.LogEvent(userEvent.EventName, userEvent.EventData);
        }

        /// <summary>
        /// Sends the event and waits until the telemetry add-in answers.
        /// </summary>
        public bool LogEnforcedFullPackageEvent(UserEvent userEvent)
        {
            if (_stopped || userEvent == null)
            {
                return false;
            }
            LogUtil.Logger.Info($"Log enforced event {userEvent.EventName}");
            return _telemetryLogger.LogEvent(userEvent.EventName, userEvent.EventData).Result;
        }

        public void Stop()
        {
            _stopped = true;
        }
    }
}
