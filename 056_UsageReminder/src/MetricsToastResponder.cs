/*
 * Sends two metrics toasts on the daily event: one always, and one only when DeviceMetricsAgent
 * reports support. The message ids are public so NotificationResponderAgent can recognise replies
 * to these toasts. Send failures turn into false results and log entries rather than exceptions.
 */
using System;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.LogUtil;
using UsageReminder.Model;
using UsageReminder.Utilities;

namespace UsageReminder
{
    public class MetricsToastResponder
    {
        private readonly string RequestComponent = "EvritraCompanionAppPlugin";
        public static string VantageMetricsToastMsgId = "3E18AB9F-EE0A-444F-AAF1-3F1345BE5FC1";
        public static string DeviceMetricsToastMsgId = "14FC87F9-2D78-428E-8B25-302B40E5F40A";

        /// <summary>
        /// Awaits the two toasts one after the other and discards their results, so a failed first
        /// toast does not stop the second.
        /// </summary>
        public async Task RespondToDailyEventAsync()
        {
            await ShowVantageMetricsToastAsync();
            await ShowDeviceMetricsToastAsync();
        }

        private async Task<bool> ShowVantageMetricsToastAsync()
        {
            return await ShowToastMessageAsync(VantageMetricsToastMsgId);
        }

        private async Task<bool> ShowDeviceMetricsToastAsync()
        {
            var deviceMetricsAgent = new DeviceMetricsAgent();
            // An exception from this check is not caught here and ends RespondToDailyEventAsync.
            var isDeviceMetricsSupported = await deviceMetricsAgent.IsDeviceMetricsSupported();
            if (isDeviceMetricsSupported)
            {
                Logger.Log(Logger.Level.DEBUG, $"ShowDeviceMetricsToastAsync: Device metrics is supported for this system. Try to show device metrics toast message.");
                return await ShowToastMessageAsync(DeviceMetricsToastMsgId);
            }
            else
            {
                Logger.Log(Logger.Level.DEBUG, $"ShowDeviceMetricsToastAsync: Device metrics is not supported for this system.");
                return false;
            }
        }

        /// <summary>
        /// Contains no await, so it runs synchronously and returns an already completed task; false
        /// means SendNotification returned false or threw, and the "failed" line is logged only
        /// after a caught exception.
        /// </summary>
        private async Task<bool> ShowToastMessageAsync(string msgId)
        {
            try
            {
                return ToastMessageSender.SendNotification(new Notification() { Id = msgId });               
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.ERROR, $"Exception while ShowToastMessageAsync({msgId}). ErrMsg: {ex.Message}");
            }

            Logger.Log(Logger.Level.DEBUG, $"ShowToastMessageAsync: failed.");
            return false;
        }
    }
}
