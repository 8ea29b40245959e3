using System;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.TelemetryClient;

namespace GenericMessagingAddin.Shared.Telemetry
{
    /// <summary>Sends messaging metrics through the service's telemetry client.</summary>
    public class EventLogger
    {
        private static readonly Lazy<EventLogger> Instance = new Lazy<EventLogger>(() => new EventLogger());

        private readonly TelemetryLogger _logger = new TelemetryLogger("GenericMessagingAddin",
            typeof(EventLogger).Assembly.GetName().Version.ToString(), "YOUR_TELEMETRY_APP_KEY");

        public static EventLogger GetInstance()
        {
            return Instance.Value;
        }

        public async Task<bool> Log(MessagingEvent messagingEvent)
        {
            if (messagingEvent == null)
            {
                return false;
            }
            try
            {
                return await _logger.LogEvent(messagingEvent.Name, messagingEvent.Data);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"EventLogger: {messagingEvent.Name} not logged. {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Sends a metric that is sent whatever the metrics optimization settings say, under the
        /// request's own application name, version and key.
        /// </summary>
        public Task<bool> LogEnforcedMetrics(LogEventRequest request)
        {
            if (request == null)
            {
                return Task.FromResult(false);
            }
            try
            {
                var data = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(request.EData ?? "{}");
                return new TelemetryLogger(request.AppName, request.AppVersion, request.AppKey)
                    .LogEvent(request.EventName, data, new { request.SID, request.EventDate });
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"EventLogger: {request.EventName} not logged. {ex.Message}");
                return Task.FromResult(false);
            }
        }
    }
}
