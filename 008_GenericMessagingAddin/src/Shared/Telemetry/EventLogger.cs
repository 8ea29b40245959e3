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
    }
}
