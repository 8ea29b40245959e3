using System;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.Messaging;
using Newtonsoft.Json;

namespace Evritra.VantageService.Utilities.TelemetryClient
{
    /// <summary>
    /// Logs an app's telemetry events with the telemetry add-in through the service.
    /// </summary>
    public class TelemetryLogger
    {
        private readonly string _appName;
        private readonly string _appVersion;
        private readonly string _appKey;

        public TelemetryLogger(string appName, string appVersion, string appKey)
        {
            _appName = appName;
            _appVersion = appVersion;
            _appKey = appKey;
        }

        /// <summary>
        /// True when the telemetry add-in stored the event; false when it refused it or the
        /// service could not be reached.
        /// </summary>
        public Task<bool> LogEvent(string eventName, object data, object extra)
        {
            return LogEvent(eventName, extra == null ? data : new { data, extra });
        }

        public Task<bool> LogEvent(string eventName, object data)
        {
            return Task.Run(() =>
            {
                var payload = new
                {
                    AppKey = _appKey,
                    AppName = _appName,
                    AppVersion = _appVersion,
                    EventName = eventName,
                    EData = JsonConvert.SerializeObject(data),
                    EventDate = DateTime.UtcNow.ToString("o")
                };
                try
                {
                    Response response = new RpcClientWrapper().SendRequest("Vantage.Telemetry", "LogEvent", JsonConvert.SerializeObject(payload));
                    return response?.ErrorCode == 0;
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error($"LogEvent {eventName} failed: {ex.Message}");
                    return false;
                }
            });
        }
    }
}
